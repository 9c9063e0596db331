using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Example;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using BottomConroller = UI.BottomConroller;
using BaseSceneType = UI.BottomConroller.BaseSceneType;

namespace Game.Tests.Start
{
    public class StartTests
    {
        // Runs frames until the Base scene shows its Base screen, for at most 30 s.
        internal static void RunUntilBaseScreen()
        {
            var watch = Stopwatch.StartNew();
            do
            {
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
            while (watch.Elapsed < TimeSpan.FromSeconds(30)
                && (SceneManager.GetActiveScene().name != "Base" || UIManager.GetTopScreen() != ScreenType.Base));
            Assert.Equal("Base", SceneManager.GetActiveScene().name);
            Assert.Equal(ScreenType.Base, UIManager.GetTopScreen());
        }

        // Runs frames until `done`, for at most 30 s; returns whether it came.
        internal static bool RunUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
            return done();
        }

        // Runs frames until the game leaves Base for a restart, then until the Base screen again.
        internal static void RunUntilRestartedToBaseScreen()
        {
            RunUntil(() => SceneManager.GetActiveScene().name != "Base");
            RunUntilBaseScreen();
        }

        // A start-driven test's end: the start's objects stopped, the auth server (which lives on across scenes) destroyed
        // in a frame of its own, the stand-in server stopped and every live object dropped.
        internal static void Stop(StandInServer standIn)
        {
            StartObjects.Stop();
            var auth = UnityEngine.Object.FindObjectOfType<AuthServerBehaviour>();
            if (auth != null)
            {
                UnityEngine.Object.Destroy(auth.gameObject);
                EngineLoop.RunFrame();
            }
            standIn.Dispose();
            EngineLoop.Reset();
        }

        // The start, end to end: the first scene's objects as example/ makes them, against the stand-in server, run
        // frame by frame until the server's user info has arrived, the Base scene is loaded and its Base screen open;
        // then a restart sent by the server goes through ProxyScene and Loading back to the Base screen, with one
        // auth server signed in.
        [Fact]
        public void FirstSceneSignsInAndLoadsBase()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer();
            var scenes = new List<string>();
            UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => scenes.Add(scene.name);
            SceneManager.sceneLoaded += onLoaded;
            try
            {
                StartObjects.LoadFirstScene();
                RunUntilBaseScreen();
                var userInfo = AuthServerBehaviour.GetAuthServer().CurrentValue.UserInfo.CurrentValue;
                Assert.Equal("Player", userInfo.Name.CurrentValue);

                scenes.Clear();
                CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
                RunUntilBaseScreen();

                Assert.Equal(new[] { "ProxyScene", "Loading", "Base" }, scenes);
                Assert.Single(UnityEngine.Object.FindObjectsOfType<AuthServerBehaviour>());
                Assert.Equal(AuthServer.StateE.Connected, AuthServerBehaviour.GetAuthServer().CurrentValue.State.CurrentValue);
            }
            finally
            {
                SceneManager.sceneLoaded -= onLoaded;
                Stop(standIn);
            }
        }

        // A sign-in refused for its version (the stand-in's lowest version, 1, is above the client's, 0) opens the update
        // screen in the first scene.
        [Fact]
        public void SignInRefusedForItsVersionOpensUpdateScreen()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer();
            GameServer.HttpEndpoint.MinVersion = 1;
            TextWriter console = Console.Out;
            try
            {
                StartObjects.LoadFirstScene();

                Assert.True(RunUntil(() => UIManager.GetTopScreen() == ScreenType.UpdateScreen));
                Assert.Equal("Loading", SceneManager.GetActiveScene().name);
                // OpenStore opens the built-in platforms table's link of the stand-in's platform (standalone).
                var log = new StringWriter();
                Console.SetOut(log);
                UnityEngine.Object.FindObjectOfType<global::UI.UpdateScreen>().OpenStore();
                Assert.Contains("Application.OpenURL https://game.example.com/", log.ToString());
            }
            finally
            {
                Console.SetOut(console);
                GameServer.HttpEndpoint.MinVersion = 0;
                Stop(standIn);
            }
        }

        // A chest event that the server pushes after the sign-in of a user with none (a userInfoUpdate with the user's events;
        // the data's event chest 3 and its event 1) ends on the client at its finish, by the server's time:
        // the offer buttons tell ChestEventFinished, which closes the event chest's screens.
        [Fact]
        public void ChestEventPushedAfterSignInEndsAtItsFinish()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, Regex.Replace(File.ReadAllText(user), "\"events\":\\s*{\\s*\"1\":\\s*{[^}]*}\\s*},", ""));
            var standIn = new StandInServer(data: data);
            DateTime ended = DateTime.MinValue;
            CommandsStreams.Main.Subscribe("OfferButtonsController.ChestEventFinished", () => ended = TimeManager.Get().Now);
            try
            {
                StartObjects.LoadFirstScene();
                RunUntilBaseScreen();
                long finish = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3;
                GameServer.SocketEndpoint.Push(new Dictionary<string, object>
                {
                    { "ec", "userInfoUpdate" },
                    { "events", new Dictionary<string, object> { { "1", new Dictionary<string, object> { { "startTime", finish - 10 }, { "finishTime", finish } } } } }
                });

                Assert.True(RunUntil(() => ended != DateTime.MinValue));
                Assert.True(ended >= Assets.Scripts.Common.Utils.CreateFromUnixTime(finish), ended.ToString("O"));
            }
            finally
            {
                Stop(standIn);
                Directory.Delete(data, true);
            }
        }

        // A restart whose storage config lists no templates (an empty download) builds the storage from the config and
        // templates that the first start kept on the device, and goes on to the Base screen.
        [Fact]
        public void RestartWithAConfigListingNoTemplatesKeepsTheKeptStorage()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string data = StandInServer.DataCopy();
            var standIn = new StandInServer(data: data);
            try
            {
                string storageCache = Path.Combine(Application.persistentDataPath, "Storage");
                if (Directory.Exists(storageCache))
                {
                    Directory.Delete(storageCache, true);
                }
                StartObjects.LoadFirstScene();
                RunUntilBaseScreen();
                File.WriteAllText(Path.Combine(data, "config.json"), "{\"settings\": {\"templates\": {}}}");

                CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
                RunUntilRestartedToBaseScreen();
            }
            finally
            {
                Stop(standIn);
                Directory.Delete(data, true);
            }
        }

        // An audio letter's Play (HQ's mail terminal) sends its start and end (audioMessageStat: each a sync command that
        // goes out at once and its queued copy; the next command waits till the connection has sent the copy): the
        // connection stays, with no reply timeout left to reconnect once the settings' reconnectTimeout (10 s) is over.
        [Fact]
        public void AudioLettersPlayKeepsTheConnection()
        {
            var seen = new List<object>();
            float loaded = 0f;
            float played = 0f;
            bool reconnected = false;
            // The letter's audio from the stand-in, as the start's GAME_AUDIO_URL points at it.
            Environment.SetEnvironmentVariable("GAME_AUDIO_URL", "http://127.0.0.1:" + StandInServer.HttpPort + "/");
            try
            {
                Game.Tests.Network.LocalFightStartTests.Run(storage =>
                {
                    CommandsStreams.Main.Subscribe<global::ServerSide.Commands.GameCommandBase>("AuthServerBehaviour.sendCommandSync", command => seen.Add(command.CommandEvent));
                    AuthServerBehaviour.GetAuthServer().CurrentValue.State.Subscribe(state => reconnected |= played > 0f && state != AuthServer.StateE.Connected);
                }, new[] { "HqButton", "MailTerminal" }, false, s =>
                {
                    // Play, once the letter's clip has loaded (a tap while it loads is ignored) and the screens' commands are answered.
                    loaded = loaded == 0f && Array.Exists(UnityEngine.Object.FindObjectsOfType<AudioSource>(), source => source.clip != null && source.clip.name.EndsWith("letter.wav")) ? Time.time : loaded;
                    if (played == 0f && loaded > 0f && Time.time > loaded + 3f)
                    {
                        played = Time.time;
                        Program.Apply("click Play");
                    }
                    // After Play, frames closer to the wall clock, as on the phone, against the connection's send loop (a pass
                    // every 100 ms): the command after a sync one's queued copy meets the copy's request still unsent.
                    if (played > 0f)
                    {
                        System.Threading.Thread.Sleep(20);
                    }
                    return played > 0f && Time.time > played + 12f;
                }, seen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_AUDIO_URL", null);
            }
            Assert.Equal(2, seen.FindAll(sent => "audioMessageStat".Equals(sent)).Count);
            Assert.False(reconnected);
        }

        // A tap on a planned notification: `pause` plans them (the first is the workshop's production), and
        // `notification` brings the app back and hands the tap to OpenBaseOnClickNotification, which opens Base's
        // workshop room.
        [Fact]
        public void NotificationTapOpensItsBaseRoom()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer();
            bool baseLoaded = false;
            CommandsStreams.Main.Subscribe<bool>(global::UI.ConnectionScreensController.EVENT_BASE_LOADED, firstTime => baseLoaded = true);
            try
            {
                StartObjects.LoadFirstScene();
                RunUntilBaseScreen();
                for (int frame = 0; frame < 600 && !baseLoaded; frame++)
                {
                    EngineLoop.RunFrame();
                }
                Assert.Equal(BaseSceneType.Center, BottomConroller.GetCurrentScene());

                Program.Apply("pause");
                Assert.NotEmpty(MRGS.MRGSNotificationManager.getInstance().getLocalNotifications());
                Program.Apply("notification");

                Assert.Equal(BaseSceneType.Production, BottomConroller.GetCurrentScene());
            }
            finally
            {
                StartObjects.Stop();
                standIn.Dispose();
                EngineLoop.Reset();
            }
        }
    }
}
