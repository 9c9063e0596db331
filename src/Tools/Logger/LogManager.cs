/*
 * Buffers Unity log messages in memory, saves them through a LogSaverBase and uploads saved files
 * in the background. The constructor subscribes to app-collapse and buffer-overflow commands,
 * hooks Application.logMessageReceived, and posts a callback that receives UserInfo. Init then
 * tracks the client-log and debug flags from that UserInfo and starts an upload. Until those flags
 * arrive both are false, so Log ignores messages and Save writes nothing. Dispose unhooks
 * everything and saves once more.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Tools.Logger
{
    public class LogManager : IDisposable
    {
        private CompositeDisposable _subscriptions;
        
        protected LogSaverBase _logSaver;
        protected LogScroller _logScroller;
        protected bool _clientLogFlag;
        protected bool _adminFlag;

        public LogManager(LogSaverBase logSaver)
        {
            // Capacity argument for the in-memory line buffer that the scroller and Save share.
            var logLinesBuffer = new LogLinesBuffer(600000);
            _logScroller = new LogScroller(logLinesBuffer);
            _logSaver = logSaver;

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("ApplicationCollapseListener.EventApplicationCollapsing", OnApplicationCollapse),
                CommandsStreams.Main.Subscribe("LogLinebufer.EventBuferOverflow", Save)
            };

            Application.logMessageReceived += Log;

            CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>)(userInfo => Init(userInfo)));

            Debug.Log($"<color=yellow>[logger] Dev logs directory: {LogSaverBase.LogsFolder}</color>");
        }

        /// <summary>
        /// Saving and uploading need the client-log flag, but logging also runs for admins, so an
        /// admin without that flag collects lines that Save then discards.
        /// </summary>
        protected virtual bool LogsUploadingEnabled => _clientLogFlag;
        protected virtual bool LoggingEnabled => _clientLogFlag || _adminFlag;

        private void Init(UserInfo userInfo)
        {
            userInfo.ClientLogEnabled.Subscribe(SetLoggingFlag);
            userInfo.DebugMode.Subscribe(SetAdminFlag);

            // Upload reads the client-log flag at call time, so it uploads here only if the
            // subscription has already set that flag.
            Upload();
        }

        private void SetLoggingFlag(bool logsEnabled) => _clientLogFlag = logsEnabled;
        private void SetAdminFlag(bool isAdmin) => _adminFlag = isAdmin;

        public void OnGui()
        {
            _logScroller.Show();
        }

        public void ScrollDownEventLog()
        {
            _logScroller.ScrollDownEventLog();
        }

        public void Save()
        {
            LoggerActionResult actionStatus;
            // The buffer is dropped whether or not the save ran or succeeded, so a failed or
            // disabled save loses those lines.
            if (LogsUploadingEnabled)
            {
                actionStatus = _logSaver.Save(_logScroller.LogLinesBuffer);
            }
            else
            {
                actionStatus = new LoggerActionResult(false, "Logs saving disabled");
            }
            _logScroller.LogLinesBuffer.Drop();
            if (actionStatus.State)
            {
                Debug.LogFormat("[logger] {0}", actionStatus.Message);
            }
            else
            {
                Debug.LogWarningFormat("[logger] {0}", actionStatus.Message);
            }
            _logScroller.LogLinesBuffer.Drop();
        }

        public virtual void Log(string condition, string stackTrace, LogType type)
        {
            if (!LoggingEnabled) return;
            _logScroller.LogLinesBuffer.Log(condition, stackTrace, type);
        }

        public void Upload()
        {
            if(LogsUploadingEnabled)
            {
                // Runs on a thread-pool thread, and LogsUploader skips the run while another
                // upload holds its mutex.
                LogsUploader.Instance.UploadAsync(LogSaverBase.LogsFolder, _logSaver);
            }
            else
            {
                Debug.LogWarning("<color=red>[logger] Logs uploading disabled</color>");
            }
        }
        
        private void OnApplicationCollapse(bool isCollapsing)
        {
            if (isCollapsing)
            {
                Save();
            }
        }

        public void Dispose()
        {
            // Unhooked before the final Save, so neither the save's own status message nor later
            // log calls reach this manager's buffer.
            Application.logMessageReceived -= Log;

            Utils.DisposeAndSetNull(ref _subscriptions);

            Save();
        }
    }
}
