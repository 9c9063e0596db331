// Stand-in for the HockeyApp SDK's crash reporting: records the report of every logged exception; uploads nothing.
using System.Collections.Generic;
using UnityEngine;

namespace HockeyApp
{
    public abstract class HockeyAppReporter : MonoBehaviour
    {
        public static readonly List<WWWForm> Reports = new List<WWWForm>();

        protected virtual void OnEnable()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        protected virtual void OnDisable()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        protected virtual bool ReportsExceptions
        {
            get { return true; }
        }

        protected virtual WWWForm CreateForm(string log)
        {
            var form = new WWWForm();
            form.AddField("log", log);
            return form;
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception || !ReportsExceptions)
                return;
            Reports.Add(CreateForm(condition + "\n" + stackTrace));
        }
    }
}
