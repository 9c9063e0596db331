using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AmfData;
using ServerSide;
using UnityEngine;
using Xunit;

namespace Game.Tests.ServerSide
{
    public class EsrvConnectionTests
    {
        // A reply as the esrv socket sends it: a 4-byte big-endian length, then the AMF body.
        static byte[] Frame(object reply)
        {
            using (var body = new MemoryStream())
            {
                CAmf3Helper.Write(body, reply);
                var length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int) body.Length));
                var frame = new byte[4 + body.Length];
                Array.Copy(length, frame, 4);
                Array.Copy(body.ToArray(), 0, frame, 4, body.Length);
                return frame;
            }
        }

        static void RunFramesUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void UserInfoEventFromTheSocketUpdatesUserInfo()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = new global::ServerData.Storage();
            storage.AddFileText("moneyTypes", "{\"moneyTypes\": {\"1\": {\"id\": 1, \"code\": 1, \"showInList\": true}}}");
            var authServer = new AuthServer();
            // AuthServerBehaviour answers this in the game.
            CommandsStreams.Main.Subscribe<Action<global::ServerData.Storage, AuthServer>>(
                AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, authServer));
            authServer.OnStorageLoaded(storage);
            var userInfo = authServer.UserInfo.CurrentValue;
            var names = new List<string>();
            userInfo.Name.Subscribe(names.Add);
            var received = false;
            CommandsStreams.Main.Subscribe(AuthServer.EVENT_USER_INFO_RECEIVED, () => received = true);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var esrv = new EsrvConnection(authServer);
            esrv.SetStorage(storage);
            esrv.Connect(new Dictionary<string, object>
            {
                {"host", "127.0.0.1"}, {"port", ((IPEndPoint) listener.LocalEndpoint).Port}, {"cid", "1"}, {"eid", 1}, {"key", "k"}
            });
            using (var client = listener.AcceptTcpClient())
            {
                var userInfoEvent = new Dictionary<string, object>
                {
                    {"ec", "userInfo"},
                    {"name", "Neo"},
                    {"money", new Dictionary<string, object> {{"1", 250}}},
                    {"skills", new Dictionary<string, object> {{"LEVEL", 5}}}
                };
                var frame = Frame(new Dictionary<string, object> {{"ev", new List<object> {userInfoEvent}}});
                client.GetStream().Write(frame, 0, frame.Length);

                RunFramesUntil(() => received);
            }
            esrv.Close();
            listener.Stop();

            Assert.True(received);
            Assert.Equal("Neo", userInfo.Name.CurrentValue);
            Assert.Contains("Neo", names);
            Assert.Equal(5, userInfo.Level.CurrentValue);
            Assert.Equal(250, userInfo.Money.Find(money => money.Code == "1").Count.CurrentValue);
        }
    }
}
