using System;
using System.IO;
using System.Runtime.CompilerServices;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools.Logger;
using UnityEngine;
using Xunit;
using Yarx.Subjects;

namespace Game.Tests.Tools
{
    public class LoggerTests
    {
        // What the server side answers on the bus: its clock, and the player once signed in (only the two log flags
        // of the player matter here).
        static UserInfo Signin()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var timeManager = new TimeManager();
            timeManager.SetServerTime(1700000000);
            CommandsStreams.Main.Subscribe<Action<TimeManager>>(AuthServerBehaviour.EVENT_GET_TIME_MANAGER, answer => answer(timeManager));
            var userInfo = (UserInfo)RuntimeHelpers.GetUninitializedObject(typeof(UserInfo));
            userInfo.ClientLogEnabled = new UnityBehavior<bool>(false);
            userInfo.DebugMode = new UnityBehavior<bool>(false);
            CommandsStreams.Main.Subscribe<Action<UserInfo>>(AuthServerBehaviour.EVENT_GET_USER_INFO, answer => answer(userInfo));
            new EncodedLogSaver();
            foreach (var file in Directory.GetFiles(LogSaverBase.LogsFolder))
            {
                File.Delete(file);
            }
            return userInfo;
        }

        static FileInfo[] SavedLogs()
        {
            return new DirectoryInfo(LogSaverBase.LogsFolder).GetFiles();
        }

        [Fact]
        public void CollapsingTheAppSavesTheLoggedLinesEncryptedAndLoadReadsThemBack()
        {
            var userInfo = Signin();
            var saver = new EncodedLogSaver();
            var manager = new LogManager(saver);
            userInfo.ClientLogEnabled.OnNext(true);
            try
            {
                Debug.Log("first line");
                Debug.LogWarning("second line");

                CommandsStreams.Main.OnNext("ApplicationCollapseListener.EventApplicationCollapsing", true);
            }
            finally
            {
                manager.Dispose();
            }

            var file = Assert.Single(SavedLogs());
            Assert.DoesNotContain("first line", File.ReadAllText(file.FullName));
            var lines = saver.Load(file).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("] first line", lines[0]);
            Assert.EndsWith("] second line", lines[1]);
        }

        [Fact]
        public void NothingIsSavedWithoutTheClientLogFlagOrWithAnEmptyBuffer()
        {
            var userInfo = Signin();
            var manager = new LogManager(new EncodedLogSaver());
            userInfo.DebugMode.OnNext(true);
            Debug.Log("seen on screen only");
            manager.Save();
            Assert.Empty(SavedLogs());

            userInfo.ClientLogEnabled.OnNext(true);
            manager.Dispose();
            Assert.Empty(SavedLogs());
        }

        [Fact]
        public void AnOverfullBufferIsSavedAtOnce()
        {
            var userInfo = Signin();
            var manager = new LogManager(new EncodedLogSaver());
            userInfo.ClientLogEnabled.OnNext(true);
            try
            {
                Debug.Log(new string('x', 600001));
                Assert.Single(SavedLogs());
            }
            finally
            {
                manager.Dispose();
            }
        }

        [Fact]
        public void LoadRefusesAFileOfAnotherKind()
        {
            Signin();
            var path = Path.Combine(LogSaverBase.LogsFolder, "notes.txt");
            File.WriteAllText(path, "plain");

            Assert.Throws<Exception>(() => new EncodedLogSaver().Load(new FileInfo(path)));
        }
    }
}
