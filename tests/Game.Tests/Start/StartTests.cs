using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Example;
using GameServer;
using ServerSide;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Start
{
    public class StartTests
    {
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The start, end to end: the first scene's objects as example/ makes them, against the stand-in server, run
        // frame by frame until the server's user info has arrived and the Base scene is loaded.
        [Fact]
        public void FirstSceneSignsInAndLoadsBase()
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
                UserInfo userInfo = null;
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromSeconds(30) && (userInfo == null || SceneManager.GetActiveScene().name != "Base"))
                {
                    EngineLoop.RunFrame();
                    Thread.Sleep(5);
                    var server = AuthServerBehaviour.GetAuthServer();
                    userInfo = server != null && server.CurrentValue != null && server.CurrentValue.UserInfoReceived.CurrentValue
                        ? server.CurrentValue.UserInfo.CurrentValue
                        : null;
                }

                Assert.Equal("Base", SceneManager.GetActiveScene().name);
                Assert.NotNull(userInfo);
                Assert.Equal("Player", userInfo.Name.CurrentValue);
            }
            finally
            {
                StartObjects.Stop();
                var auth = UnityEngine.Object.FindObjectOfType<AuthServerBehaviour>();
                if (auth != null)
                {
                    UnityEngine.Object.Destroy(auth.gameObject);
                    EngineLoop.RunFrame();
                }
                http.Stop();
                socket.Stop();
                EngineLoop.Reset();
            }
        }
    }
}
