/*
 * Holds the app-wide command channels as static properties, along with a shared internet-time
 * value. The static constructor calls ResetChans, which replaces all five channels with new
 * subjects and resets the time to an invalid minimum. Subscribers to the old subjects receive
 * nothing sent after a reset and must subscribe again. PauseAll and UnpauseAll apply the same call
 * to all five channels.
 */
using System;
using Yarx;
using Yarx.Subjects;
using UnityEngine;

// Все потоки команд тут

public static class CommandsStreams
{
    public class TimeData : IComparable
    {
        public readonly DateTime Date;
        public readonly bool Valid;

        public TimeData(DateTime date, bool valid)
        {
            Date = date;
            Valid = valid;
        }

        /// <summary>
        /// Two valid values compare by date. Otherwise only Valid is compared, so any invalid value
        /// sorts before any valid one, and two invalid values are equal whatever their dates.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as TimeData;
            if (Valid && other.Valid)
            {
                return Date.CompareTo(other.Date);
            }
            return Valid.CompareTo(other.Valid);
        }
    }

    private static CompositeDisposable _subscriptions = new CompositeDisposable();
    
    // Основной поток.
    public static CommandSubject Main { get; private set; }

    // Сетевой поток. Сообщения, связанные с отправкой/приемом и синхронизацией данных с сервером.
    public static CommandSubject Network { get; private set; }

    // Внешний поток. Сообщения среды выполнения - входящие звонки, сообщения и т.д.
    public static CommandSubject External { get; private set; }

    // Внутренние сообщения сервера модели.
    public static CommandSubject Server { get; private set; }

    // Сообщения для дебаг меню
    public static CommandSubject Debug { get; private set; }

    public static UnityBehavior<TimeData> InternetTime;

    static CommandsStreams()
    {
        ResetChans();
    }

    public static void ResetChans()
    {
        // Disposing the old composite releases everything registered in it before a fresh one
        // takes its place.
        _subscriptions.Dispose();
        _subscriptions = new CompositeDisposable();

        Main = new CommandSubject();
        Network = new CommandSubject();
        External = new CommandSubject();
        Server = new CommandSubject();
        Debug = new CommandSubject();

        // Starts invalid at DateTime.MinValue, so it sorts below any valid time.
        InternetTime = new UnityBehavior<TimeData>(new TimeData(DateTime.MinValue, false));

        // Forces a collection so the subjects just dropped can be reclaimed at once.
        GC.Collect();
    }

    public static void PauseAll()
    {
        Main.Pause();
        Network.Pause();
        External.Pause();
        Server.Pause();
        Debug.Pause();
    }

    public static void UnpauseAll()
    {
        Main.Unpause();
        Network.Unpause();
        External.Unpause();
        Server.Unpause();
        Debug.Unpause();
    }
}
