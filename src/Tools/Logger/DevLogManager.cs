/*
 * Log manager variant with logging forced on. It sends each message, with its stack trace and
 * type, straight into the log scroller's line buffer.
 */
using UnityEngine;

namespace Tools.Logger
{
    public class DevLogManager : LogManager
    {
        public DevLogManager(LogSaverBase logSaver) : base(logSaver)
        {
        }

        protected override bool LoggingEnabled
        {
            get { return true; }
        }

        public override void Log(string condition, string stackTrace, LogType type)
        {
            _logScroller.LogLinesBuffer.Log(condition, stackTrace, type);
        }
    }
}
