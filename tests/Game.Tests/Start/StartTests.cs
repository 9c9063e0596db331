using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Example;
using ServerSide;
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
