/*
 * Builds "statBase" statistics commands. The constructor is private, so instances come only from
 * the factory methods. Each instance starts with an empty result, a no-op success handler and a
 * logging error handler, and its factory fills a fixed set of keys.
 */
using Network;
using System;
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class StatBaseCommand : GameCommandBase
    {
        public const string EVENT = "statBase";

        private StatBaseCommand() :
            base("statBase")
        {
            Result = new Dictionary<string, object>();
            OnSuccess = new Action<Dictionary<string, object>>(delegate (Dictionary<string, object> data)
            {
            });
            OnError = UnityEngine.Debug.LogError;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("result")]
        public Dictionary<string, object> Result { get; private set; }

        public static StatBaseCommand CreateFirstBaseEnter(int time)
        {
            // This collection initializer adds entries to the Result the constructor created; it
            // does not replace that dictionary.
            return new StatBaseCommand() { Result = { { "first_base_enter_time", time} } };
        }

        public static StatBaseCommand CreateSecondBaseEnter(int time)
        {
            return new StatBaseCommand() { Result = { { "second_base_enter_time", time} } };
        }

        public static StatBaseCommand CreateResponseStat(float min, float max, float average)
        {
            // For example, min 0.1, max 0.9 and average 0.4 produce three float entries with those
            // values.
            return new StatBaseCommand() { Result = { { "min_response_time", min }, { "max_response_time", max }, { "avg_response_time", average } } };
        }

        public static StatBaseCommand CreateGraphicsSettingsStat(int quality, int fpsLimit)
        {
            // Quality and the fps limit are stored as ints under "graphics_quality" and
            // "fps_limiter".
            return new StatBaseCommand() { Result = { { "graphics_quality", quality}, {"fps_limiter", fpsLimit } } };
        }
    }
}
