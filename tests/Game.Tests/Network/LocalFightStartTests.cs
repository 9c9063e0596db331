using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Example;
using GameServer;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Network
{
    public class LocalFightStartTests
    {
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The start (example/) against the stand-in server until Base, then the local game that `pick` takes from
        // the storage is started with `start`'s event, as the game starts it; runs until `done` or 60 s.
        static void Run(Func<Storage, ILocalGame> pick, string start, Func<List<object>, bool> done, List<object> seen)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            int httpPort = FreePort();
            int socketPort = FreePort();
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            var http = new HttpEndpoint(httpPort, socketPort, data);
            var socket = new SocketEndpoint(socketPort, Path.Combine(data, "user.json"));
            http.Start();
            socket.Start();
            AuthServer.AuthUrl = "http://127.0.0.1:" + httpPort + "/proj/auth.php?format=js";
            try
            {
                StartObjects.LoadFirstScene();
                var watch = Stopwatch.StartNew();
                bool started = false;
                while (watch.Elapsed < TimeSpan.FromSeconds(60) && !done(seen))
                {
                    EngineLoop.RunFrame(0.05f);
                    Thread.Sleep(2);
                    if (!started && SceneManager.GetActiveScene().name == "Base")
                    {
                        started = true;
                        CommandsStreams.Main.Subscribe<FightFinishInfo>("AuthServer.FightFinish", info => seen.Add(info));
                        CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, type => seen.Add(type));
                        CommandsStreams.Main.OnNext(start, pick(Storage.GetStorage()));
                    }
                }
                Assert.True(done(seen), string.Join(", ", seen));
            }
            finally
            {
                StartObjects.Stop();
                http.Stop();
                socket.Stop();
                EngineLoop.Reset();
            }
        }

        // A mission started as its splash screen starts it: the enemy kills the player, the fight's finish reaches
        // the server and its answer, and the defeat screen opens.
        [Fact]
        public void MissionFromTheStartRunsToItsResult()
        {
            var seen = new List<object>();
            Run(storage => storage.Missions[2], "Server.startOffline", s => s.Exists(o => o is ScreenType && (ScreenType)o == ScreenType.PveDefeatLoading), seen);
            Assert.Contains(seen, o => o is FightFinishInfo);
        }
    }
}
