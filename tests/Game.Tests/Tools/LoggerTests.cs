/*
 * Tests the client log capture: lines logged through Unity's Debug go into a LogManager's buffer,
 * which an EncodedLogSaver writes as an encoded file in LogSaverBase.LogsFolder and can read back.
 * Each test starts with Signin, which resets the loop and bus and answers the time and user
 * requests. A manager made after that is steered by the two flags on the returned user. The tests
 * cover saving on collapse, on pause after a restart, and on an overfull buffer; no save without
 * the flag or with an empty buffer; upload on the next start; and refusal of a foreign file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ServerSide;
using ServerSide.UserInfoComponents;
using Game.Tests.Start;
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
            // Reset first, so that subscriptions and log capture left by an earlier test neither
            // answer nor log here.
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var timeManager = new TimeManager();
            timeManager.SetServerTime(1700000000);
            CommandsStreams.Main.Subscribe<Action<TimeManager>>(AuthServerBehaviour.EVENT_GET_TIME_MANAGER, answer => answer(timeManager));
            // Built without running its constructor, so only the two flags below are set, and any
            // other member read from this user stays null or zero.
            var userInfo = (UserInfo)RuntimeHelpers.GetUninitializedObject(typeof(UserInfo));
            userInfo.ClientLogEnabled = new UnityBehavior<bool>(false);
            userInfo.DebugMode = new UnityBehavior<bool>(false);
            CommandsStreams.Main.Subscribe<Action<UserInfo>>(AuthServerBehaviour.EVENT_GET_USER_INFO, answer => answer(userInfo));
            new EncodedLogSaver();
            // Emptied so that each test's Assert.Single or Assert.Empty counts only the files it
            // saved itself.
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

                // The collapse event with true is what writes the file here; no Save call is made.
                CommandsStreams.Main.OnNext("ApplicationCollapseListener.EventApplicationCollapsing", true);
            }
            finally
            {
                // Disposed in finally so its capture of Debug output ends even when an assertion
                // fails.
                manager.Dispose();
            }

            var file = Assert.Single(SavedLogs());
            Assert.DoesNotContain("first line", File.ReadAllText(file.FullName));
            // Load decodes what the raw file hides, and each decoded line keeps a prefix ending in
            // "] " before its message.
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
            // Only DebugMode is on, so this line is not buffered and Save writes no file.
            Debug.Log("seen on screen only");
            manager.Save();
            Assert.Empty(SavedLogs());

            userInfo.ClientLogEnabled.OnNext(true);
            // The flag comes on only after the line, so the buffer is still empty at Dispose and
            // no file appears.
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
                // A single line of 600001 characters overfills the buffer, so a file is written
                // during this call, before any Save, collapse or Dispose.
                Debug.Log(new string('x', 600001));
                Assert.Single(SavedLogs());
            }
            finally
            {
                manager.Dispose();
            }
        }

        // The dev log capture from the start, for the server's user with the client log on: after a restart (a reset
        // through Loading) the app's pause still saves the logged lines, and the start after the next restart uploads
        // them to the server.
        [Fact]
        public void AfterARestartAPauseSavesTheLogsAndTheNextStartUploadsThem()
        {
            // An earlier start's log capture is ended (and its lines dropped) first.
            Signin();
            LogManagerProvider.Dispose();
            Array.ForEach(SavedLogs(), file => file.Delete());
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string data = StandInServer.DataCopy();
            var standIn = new StandInServer(data: data);
            try
            {
                Example.StartObjects.LoadFirstScene();
                StartTests.RunUntilBaseScreen();
                CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
                StartTests.RunUntilRestartedToBaseScreen();
                // Waits for the restarted start to upload and delete any file already saved, so
                // the pause's save is the only file left.
                StartTests.RunUntil(() => SavedLogs().Length == 0);

                Debug.Log("a line before the pause");
                // Pausing and resuming is enough to write the buffered line to a file.
                EngineLoop.Pause(true);
                EngineLoop.Pause(false);
                var saved = Assert.Single(SavedLogs());
                // The uploader waits a second after each file (a start's upload is skipped while one runs), and a save in
                // the same second would write over this one.
                Thread.Sleep(1000);

                CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
                StartTests.RunUntilRestartedToBaseScreen();
                StartTests.RunUntil(() => SavedLogs().Length == 0);
                // The next start has uploaded and removed that file, and its text now sits in the
                // logs folder of the server's data copy.
                Assert.False(File.Exists(saved.FullName));
                Assert.Contains(Directory.GetFiles(Path.Combine(data, "logs")), log => File.ReadAllText(log).Contains("a line before the pause"));
            }
            finally
            {
                // Stops the scenes before the server, then resets the loop and deletes the data
                // copy along with the uploaded logs.
                Example.StartObjects.Stop();
                standIn.Dispose();
                EngineLoop.Reset();
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void LoadRefusesAFileOfAnotherKind()
        {
            Signin();
            var path = Path.Combine(LogSaverBase.LogsFolder, "notes.txt");
            File.WriteAllText(path, "plain");

            // Assert.Throws passes only if Load on a plain text file throws exactly Exception, not
            // a derived type.
            Assert.Throws<Exception>(() => new EncodedLogSaver().Load(new FileInfo(path)));
        }
    }
}
