/*
 * Renders a TimeSpan into a UI Text in one of four layouts chosen in the inspector, after passing
 * the value through CeilSeconds. The word layout builds its parts from localized phrases in
 * storage. The digital layouts pad numbers to two digits, and the clock layout reads the span as a
 * time of day. When a phrase code is set, the formatted time is put into that phrase as its
 * argument before it is shown.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace Common.Timer
{
    public class TimerFormat : MonoBehaviour
    {
        public enum Formats
        {
            WithWords,
            DigitalShort,
            DigitalLong,
            TimeAmpm,
        }

#pragma warning disable 649
        [SerializeField] private Formats _format;
        [SerializeField] private Text _textField;
        [SerializeField] private string _phraseCode;
#pragma warning restore 649

        public void Format(TimeSpan time)
        {
            time = time.CeilSeconds();
            // The "none" text survives only if _format holds a value outside the four cases.
            var timerFormat = "none";
            switch (_format)
            {
                case Formats.WithWords:
                    timerFormat = withWords(time);
                    break;

                case Formats.DigitalShort:
                    timerFormat = digitalShort(time);
                    break;

                case Formats.DigitalLong:
                    timerFormat = digitalLong(time);
                    break;

                case Formats.TimeAmpm:
                    timerFormat = timeAmpm(time);
                    break;
            }

            // An empty code shows the bare time; otherwise the phrase's placeholder receives the
            // time string.
            if (_phraseCode != string.Empty)
            {
                timerFormat = GeneratorUtils.GetPhrase(Storage.GetStorage(), _phraseCode).F(timerFormat);
            }

            _textField.text = timerFormat;
        }

        /// <summary>
        /// Shows only the two largest units starting from the first non-zero one. For example, 1
        /// day 3 h 20 min shows the days and hours phrases, and 5 min 7 s shows minutes and
        /// seconds. Anything under one minute shows only seconds, including 0.
        /// </summary>
        private static string withWords(TimeSpan time)
        {
            var storage = Storage.GetStorage();
            if (time.Days > 0)
            {
                var daysText = GeneratorUtils.GetPhrase(storage, "TextActiveDays").F(time.Days);
                var hoursText = GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveHours").F(time.Hours);
                return "{0} {1}".F(daysText, hoursText);
            }

            if (time.Hours > 0)
            {
                var hoursText = GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveHours").F(time.Hours);
                var minutesText = GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveMinutes").F(time.Minutes);
                return "{0} {1}".F(hoursText, minutesText);
            }

            if (time.Minutes > 0)
            {
                var minutesText = GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveMinutes").F(time.Minutes);
                var secondsText = GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveSeconds").F(time.Seconds);
                return "{0} {1}".F(minutesText, secondsText);
            }

            return GeneratorUtils.GetPhrase(storage, "Fight_PreparePvPActiveSeconds").F(time.Seconds);
        }

        /// <summary>
        /// Uses hh:mm when at least one hour remains, mm:ss when at least one minute remains, and
        /// otherwise ss. For example, 1:05:30 gives 01:05 and 0:04:09 gives 04:09. Whole days are
        /// ignored because only the Hours component is read.
        /// </summary>
        private static string digitalShort(TimeSpan time)
        {
            if (time.Hours > 0)
            {
                var twoDigitsSymbol = "00";
                var hoursPart = time.Hours.ToString(twoDigitsSymbol);
                var minutesPart = time.Minutes.ToString(twoDigitsSymbol);
                return "{0}:{1}".F(hoursPart, minutesPart);
            }

            if (time.Minutes > 0)
            {
                var twoDigitsSymbol = "00";
                var minutesPart = time.Minutes.ToString(twoDigitsSymbol);
                var secondsPart = time.Seconds.ToString(twoDigitsSymbol);
                return "{0}:{1}".F(minutesPart, secondsPart);
            }

            return time.Seconds.ToString("00");
        }

        /// <summary>
        /// Always hh:mm:ss built from the components, so whole days drop out: 1 day 2 h shows
        /// 02:00:00.
        /// </summary>
        private static string digitalLong(TimeSpan time)
        {
            var twoDigitsSymbol = "00";
            var hoursPart = time.Hours.ToString(twoDigitsSymbol);
            var minutesPart = time.Minutes.ToString(twoDigitsSymbol);
            var secondsPart = time.Seconds.ToString(twoDigitsSymbol);
            return "{0}:{1}:{2}".F(hoursPart, minutesPart, secondsPart);
        }

        /// <summary>
        /// Treats the span as time since midnight. Hours above 12 lose 12 and get pm, so 15:30
        /// gives 03:30 pm. Exactly 12 gives 12:xx pm, and 0 gives 00:xx am.
        /// </summary>
        private static string timeAmpm(TimeSpan time)
        {
            const string twoDigitsSymbol = "00";
            if (time.Hours > 12)
            {
                return "{0}:{1} pm".F((time.Hours - 12).ToString(twoDigitsSymbol), time.Minutes.ToString(twoDigitsSymbol));
            }

            return "{0}:{1} {2}".F(time.Hours.ToString(twoDigitsSymbol), time.Minutes.ToString(twoDigitsSymbol), time.Hours == 12 ? "pm" : "am");
        }
    }
}
