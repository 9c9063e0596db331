/*
 * Keeps a TCP link between a game server and its proxy, with one JSON object per line in each
 * direction. Start connects, makes this instance the static current one and announces the server
 * with a server_start event carrying the context. Update, polled repeatedly, drains the socket,
 * splits the text into lines and passes each parsed object to Handle, which forwards it onto
 * CommandsStreams.Main. Static Send and SendError write to the proxy through the current instance,
 * and Dispose unregisters and closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Assets.Scripts.Common;
using UnityEngine;

namespace Network
{
    /// <summary>
    /// Control channel of a game server run behind the proxy: one JSON object per line each way.
    /// The server registers itself with its context; the proxy asks it to start and finish games,
    /// for its status and to reload its data; the games report back through Send.
    /// </summary>
    public class ProxyControlChannel : IControlChannel
    {
        /// <summary>
        /// Shared by the static Send and SendError. The latest Start sets it, and Dispose clears it
        /// only while it still points at the instance being disposed.
        /// </summary>
        private static ProxyControlChannel _current;

        private TcpClient _client;
        private StreamWriter _writer;
        /// <summary>
        /// Holds text that has arrived but has no closing newline yet, so a command split across
        /// reads waits here until its line completes.
        /// </summary>
        private readonly StringBuilder _incoming = new StringBuilder();
        private readonly byte[] _buffer = new byte[4096];

        public void Start(string host, int port, Dictionary<string, object> context)
        {
            _client = new TcpClient(host, port);
            // UTF-8 without a byte-order mark keeps the first line plain JSON, and AutoFlush sends
            // each line at once instead of holding it in the writer.
            _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            _current = this;

            Write(new Dictionary<string, object>
            {
                { "event", "server_start" },
                { "data", context }
            });
        }

        /// <summary>
        /// Sends one command to the proxy; does nothing when no proxy channel runs, as in a local
        /// game.
        /// </summary>
        public static void Send(string json)
        {
            if (_current != null)
            {
                _current.WriteLine(json);
            }
        }

        public static void SendError(string message, int fightId)
        {
            if (_current != null)
            {
                _current.Write(new Dictionary<string, object>
                {
                    { "event", "error" },
                    { "data", new Dictionary<string, object> { { "fightId", fightId }, { "message", message } } }
                });
            }
        }

        public void Update()
        {
            if (_client == null || !_client.Connected)
            {
                return;
            }

            var stream = _client.GetStream();
            // Reads only data that is already queued, so Update does not stop to wait for the
            // proxy.
            while (stream.DataAvailable)
            {
                var size = stream.Read(_buffer, 0, _buffer.Length);
                _incoming.Append(Encoding.UTF8.GetString(_buffer, 0, size));
            }

            var text = _incoming.ToString();
            int end;
            // Each pass cuts one complete line off the front. For example, 'a\nb' handles 'a' and
            // leaves 'b' to wait for its newline in a later Update.
            while ((end = text.IndexOf('\n')) >= 0)
            {
                var line = text.Substring(0, end).Trim();
                text = text.Substring(end + 1);
                if (line.Length > 0)
                {
                    // A line that is not a JSON object becomes null through the as cast, and
                    // Handle returns on null.
                    Handle(JsonUtils.Deserialize(line) as Dictionary<string, object>);
                }
            }
            _incoming.Length = 0;
            _incoming.Append(text);
        }

        private void Handle(Dictionary<string, object> command)
        {
            if (command == null)
            {
                return;
            }

            // Only the first matching key is acted on, checked in the order start, finish, status,
            // update. Start and status pass WriteLine so the game can answer on this channel.
            if (command.ContainsKey("start"))
            {
                var gameInfo = GameInfo.Create(command["start"] as Dictionary<string, object>);
                CommandsStreams.Main.OnNext<GameInfo, Action<string>>("GameNetworkFactory.startGame", gameInfo, WriteLine);
            }
            else if (command.ContainsKey("finish"))
            {
                var gameInfo = GameInfo.Create(command["finish"] as Dictionary<string, object>);
                CommandsStreams.Main.OnNext("GameNetworkFactory.finishGame", gameInfo);
            }
            else if (command.ContainsKey("status"))
            {
                CommandsStreams.Main.OnNext<Action<string>>("GameNetworkFactory.getStatus", WriteLine);
            }
            else if (command.ContainsKey("update"))
            {
                CommandsStreams.Main.OnNext("GameNetworkFactory.updateData");
            }
            else
            {
                Debug.LogWarning("Unknown control command: " + JsonUtils.Serialize(command));
            }
        }

        private void Write(Dictionary<string, object> command)
        {
            WriteLine(JsonUtils.Serialize(command));
        }

        private void WriteLine(string json)
        {
            _writer.WriteLine(json);
        }

        public void Dispose()
        {
            if (_current == this)
            {
                _current = null;
            }
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }
    }
}
