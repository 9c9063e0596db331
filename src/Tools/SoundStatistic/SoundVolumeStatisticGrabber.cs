using System;
using System.Globalization;
using Assets.Scripts.Common;
using HeadphonesDetectorPlugin;
using ServerSide.Commands;
using UnityEngine;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Tools.SoundStatistic {
/// <summary>
/// Sends a sound volume statistic at most once per calendar day. Awake reads the last sending date
/// from PlayerPrefs. If that date is before today, it waits for the base-loaded event; otherwise it
/// raises OnSent at once so the wrapper destroys it. On base load it stores today's date and builds
/// a command from the device volume and the music and sound settings. Ten seconds later it sends
/// the command and raises OnSent.
/// </summary>
public class SoundVolumeStatisticGrabber : MonoBehaviour
    {
        public const string EVENT_VOLUME_STATS_SENT = "SoundVolumeStatisticGrabber.OnSent";
        
        private const string LAST_LOG_DATE_KEY = "LastLoginDate";

        private const float TIME_TO_WAIT = 10f;

        private DateTime _lastLoginDate;
        private Coroutine _statisticSendingCoroutine;

        private void Awake()
        {
            string lastLoginDateStr = PlayerPrefs.GetString(LAST_LOG_DATE_KEY);
            // A missing or unparsable string fails TryParseExact and leaves DateTime.MinValue,
            // which is before today, so the statistic is sent.
            DateTime.TryParseExact(lastLoginDateStr, "MM/dd/yyyy", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out _lastLoginDate);
            // The flag is true when the stored date is earlier than today, not equal to it.
            bool dateIsToday = _lastLoginDate < DateTime.Today;
            if (dateIsToday)
            {
                CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded)
                    .WhileAlive(this);
            }
            else
            {
                CommandsStreams.Main.OnNext(EVENT_VOLUME_STATS_SENT);
            }
        }

        private void OnBaseLoaded(bool isFirstBaseInGame)
        {
            // Only one delayed send is scheduled per object, even if the base loads again.
            if (_statisticSendingCoroutine != null)
            {
                return;
            }

            // Storing the date now makes later launches on the same day skip sending.
            string newDateStr = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            PlayerPrefs.SetString(LAST_LOG_DATE_KEY, newDateStr);
            // The command is built here, so it holds the values read at base load, not those at
            // send time.
            var command = GetSoundStatisticCommand();
            _statisticSendingCoroutine = Utils.StartDelayedCoroutine(this, TIME_TO_WAIT,
                () => { SendCommandAndDestroySelf(command); });
        }

        private GameCommandBase GetSoundStatisticCommand()
        {
            var receiver = HeadphonesStateReceiverStorage.GetReceiver();
            var soundSettingsStorage = new SoundSettingsStorage();
            soundSettingsStorage.Read();

            int deviceVolume = receiver.GetDeviceVolume();
            // The settings are on/off flags, reported as 100 or 0 percent.
            int musicVolumePercent = soundSettingsStorage.GetMusicState() ? 100 : 0;
            int soundVolumePercent = soundSettingsStorage.GetSoundState() ? 100 : 0;
            var command =
                new SoundVolumeStatisticCommand(deviceVolume, soundVolumePercent, musicVolumePercent)
                {
                    OnError = Debug.LogError
                };
            return command;
        }

        private void SendCommandAndDestroySelf(GameCommandBase command)
        {
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            // The wrapper reacts to this event by destroying this grabber's object.
            CommandsStreams.Main.OnNext(EVENT_VOLUME_STATS_SENT);
        }
    }
}
