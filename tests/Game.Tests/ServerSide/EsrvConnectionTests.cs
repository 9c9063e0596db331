/*
 * Drives an EsrvConnection against a loopback TcpListener that stands in for the server. The
 * constructor loads storage, answers the storage request on CommandsStreams, connects, then pumps
 * EngineLoop frames until WhenConnected resolves. Tests write length-prefixed AMF frames to the
 * accepted socket with Send and read the client's frames with Receive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using AmfData;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;
using Xunit;

namespace Game.Tests.ServerSide
{
    public class EsrvConnectionTests : IDisposable
    {
        readonly AuthServer _authServer;
        readonly TcpListener _listener;
        readonly EsrvConnection _esrv;
        readonly TcpClient _client;

        // A user with the storage the game loads (one file holds every table, read by name), and an
        // esrv connection to a socket the test answers in the server's place.
        public EsrvConnectionTests()
        {
            // The engine loop and the channels are static, so they are reset before anything
            // subscribes.
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = new global::ServerData.Storage();
            var content = File.ReadAllText(DataFile("storage.json"));
            foreach (var table in ((Dictionary<string, object>) MiniJSON.Json.Deserialize(content)).Keys)
            {
                storage.AddFileText(table, content);
            }
            _authServer = new AuthServer();
            // AuthServerBehaviour answers this in the game.
            CommandsStreams.Main.Subscribe<Action<global::ServerData.Storage, AuthServer>>(
                AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, _authServer));
            _authServer.OnStorageLoaded(storage);

            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the connect settings.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            _esrv = new EsrvConnection(_authServer);
            _esrv.SetStorage(storage);
            _esrv.Connect(new Dictionary<string, object>
            {
                {"host", "127.0.0.1"}, {"port", ((IPEndPoint) _listener.LocalEndpoint).Port}, {"cid", "1"}, {"eid", 1}, {"key", "k"},
                {"http", "http://127.0.0.1/"}, {"enableAmfsGzipping", 0}
            });
            // This blocks until the connection's socket reaches the listener.
            _client = _listener.AcceptTcpClient();
            // Receive fails after ten seconds without data instead of hanging.
            _client.ReceiveTimeout = 10000;
            RunFramesUntil(() => _esrv.WhenConnected().CurState == RSG.PromiseState.Resolved);
        }

        public void Dispose()
        {
            _client.Dispose();
            _esrv.Close();
            _listener.Stop();
        }

        /// <summary>
        /// CallerFilePath fills here with this source file's path at compile time, so data is read
        /// from the Data folder beside it.
        /// </summary>
        static string DataFile(string name, [CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "Data", name);
        }

        // Frames as the esrv socket sends them: a 4-byte big-endian length, then the AMF body.
        void Send(object reply)
        {
            using (var body = new MemoryStream())
            {
                CAmf3Helper.Write(body, reply);
                // The length is put in network order before GetBytes, which makes it big-endian: a
                // 300-byte body goes out as 00 00 01 2C.
                var length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int) body.Length));
                _client.GetStream().Write(length, 0, 4);
                _client.GetStream().Write(body.ToArray(), 0, (int) body.Length);
            }
        }

        CMixArray Receive()
        {
            var length = new byte[4];
            // ReadExactly waits for all the bytes, while Read could return fewer.
            _client.GetStream().ReadExactly(length, 0, 4);
            var body = new byte[IPAddress.NetworkToHostOrder(BitConverter.ToInt32(length, 0))];
            _client.GetStream().ReadExactly(body, 0, body.Length);
            return (CMixArray) CAmf3Helper.GetObject(body);
        }

        /// <summary>
        /// Pumps frames every 10 ms until done is true or ten seconds pass. A timeout does not fail
        /// the test, so callers check afterwards.
        /// </summary>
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
            var userInfo = _authServer.UserInfo.CurrentValue;
            var names = new List<string>();
            userInfo.Name.Subscribe(names.Add);
            var received = false;
            CommandsStreams.Main.Subscribe(AuthServer.EVENT_USER_INFO_RECEIVED, () => received = true);

            Send(new Dictionary<string, object>
            {
                {"ev", new List<object>
                {
                    new Dictionary<string, object>
                    {
                        {"ec", "userInfo"},
                        {"name", "Neo"},
                        {"money", new Dictionary<string, object> {{"1", 250}}},
                        {"skills", new Dictionary<string, object> {{"LEVEL", 5}}}
                    }
                }}
            });
            RunFramesUntil(() => received);

            Assert.True(received);
            Assert.NotEqual(DateTime.MinValue, _authServer.LastUserInfoUpdateTime);
            Assert.Equal("Neo", userInfo.Name.CurrentValue);
            Assert.Contains("Neo", names);
            Assert.Equal(5, userInfo.Level.CurrentValue);
            // The money entry keyed "1" becomes the Money item whose Code is "1", with a count of
            // 250.
            Assert.Equal(250, userInfo.Money.Find(money => money.Code == "1").Count.CurrentValue);
        }

        [Fact]
        public void CommandReplyWithItsUniqidReachesOnSuccessAndFreesTheQueue()
        {
            Dictionary<string, object> answer = null;
            _esrv.HandleEsrvCommand(new PingCommand {OnSuccess = data => answer = data}, false);
            _esrv.HandleEsrvCommand(new PingCommand(), false);
            // Two pings are queued, but only the first one, fp;1, goes out while its reply is
            // awaited.
            _esrv.ProcessCommands();

            var request = Receive();
            Assert.Equal("fp;1", request["sq"]);
            // The reply echoes sq and uniqid to match the waiting command.
            Send(new Dictionary<string, object>
            {
                {"sq", request["sq"]}, {"uniqid", request["uniqid"]}, {"rs", true},
                {"data", new Dictionary<string, object> {{"pong", 1}}}
            });
            RunFramesUntil(() => !_esrv.IsWaitingResponse);

            Assert.Equal(1, answer["pong"]);
            // Once the reply is handled, the queue is free again and the second ping goes out as
            // fp;2.
            _esrv.ProcessCommands();
            Assert.Equal("fp;2", Receive()["sq"]);
        }
    }
}
