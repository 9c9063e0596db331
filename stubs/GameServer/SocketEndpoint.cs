// Stand-in for the game's esrv socket: frames of a 4-byte big-endian length and an AMF3 body, each command answered by its sq and uniqid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public class SocketEndpoint
    {
        private static readonly List<Stream> Clients = new List<Stream>();

        private readonly TcpListener _listener;
        private readonly string _userFile;

        public SocketEndpoint(int port, string userFile)
        {
            _listener = new TcpListener(IPAddress.Parse(Program.Host), port);
            _userFile = userFile;
            UserId = Convert.ToString(Program.ReadJsonFile(userFile)["uid"]);
            Answers.Forget();
        }

        public static string UserId { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        // A stopped server drops its signed-in clients' connections.
        public void Stop()
        {
            _listener.Stop();
            lock (Clients)
            {
                Clients.ForEach(client => client.Close());
                Clients.Clear();
            }
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Program.Log("socket: client {0} connected", client.Client.RemoteEndPoint);
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (var answers = new Answers(Path.GetDirectoryName(_userFile), ev => Push(ev, stream)))
            {
                try
                {
                    byte[] header = new byte[4];
                    while (ReadFully(stream, header))
                    {
                        int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
                        byte[] body = new byte[length];
                        if (!ReadFully(stream, body))
                        {
                            break;
                        }
                        var command = (Dictionary<string, object>)Amf3.Read(body);
                        var reply = Reply(command, answers);
                        // Pushed events reach the clients that signed in.
                        lock (Clients)
                        {
                            if (Get(command, "rc") == "auth" && !Clients.Contains(stream))
                            {
                                Clients.Add(stream);
                            }
                        }
                        Program.Matchmaking?.Hear(command, stream, reply);
                        var bonusLog = Program.Matchmaking?.TakeBonusLog(stream);
                        if (bonusLog != null)
                        {
                            ((Dictionary<string, object>)reply["data"])["bonusLog"] = bonusLog;
                            Program.Log("socket: the fight's bonus log goes with that reply");
                        }
                        Send(stream, reply);
                    }
                }
                catch (Exception e)
                {
                    Program.Log("socket error {0}", e.Message);
                }
                lock (Clients)
                {
                    Clients.Remove(stream);
                }
            }
            Program.Log("socket: client disconnected");
        }

        // Pushes one event ({ec, ...}) in an ev list to every signed-in client, or to the one given; its empty sq answers no command.
        public static void Push(Dictionary<string, object> ev, Stream client = null)
        {
            var message = new Dictionary<string, object>
            {
                {"sq", ""},
                {"tm", (double)DateTimeOffset.UtcNow.ToUnixTimeSeconds()},
                {"ev", new List<object> { ev }}
            };
            List<Stream> clients;
            lock (Clients)
            {
                clients = client != null ? new List<Stream> { client } : new List<Stream>(Clients);
            }
            foreach (Stream stream in clients)
            {
                try
                {
                    Send(stream, message);
                }
                catch (Exception e)
                {
                    Program.Log("socket error {0}", e.Message);
                }
            }
            Program.Log("socket: event {0} pushed to {1} client(s)", ev["ec"], clients.Count);
        }

        // The answer of a command: an empty data, and the Base jobs' answers computed from the request (Answers).
        private Dictionary<string, object> Reply(Dictionary<string, object> command, Answers answers)
        {
            string rc = Get(command, "rc");
            var reply = new Dictionary<string, object>
            {
                {"sq", Get(command, "sq")},
                {"rs", true},
                {"tm", (double)DateTimeOffset.UtcNow.ToUnixTimeSeconds()},
                {"data", new Dictionary<string, object>()}
            };
            if (command.ContainsKey("uniqid"))
            {
                reply["uniqid"] = Get(command, "uniqid");
            }
            if (rc == "auth")
            {
                var userInfo = answers.SignIn(_userFile, Get(command, "key") ?? "", Get(command, "cid"));
                userInfo["ec"] = "userInfo";
                reply["ev"] = new List<object> { userInfo };
            }
            // A local fight's finish: its fight_finish event with the outcome sent (a win's bonus log is the answer's, Answers).
            var result = rc == "finishFight" && command.ContainsKey("result") ? command["result"] as Dictionary<string, object> : null;
            if (result != null)
            {
                var finish = new Dictionary<string, object> { {"ec", "fight_finish"} };
                foreach (string key in new[] { "fightId", "winner" })
                {
                    if (result.ContainsKey(key))
                    {
                        finish[key] = result[key] is int ? (long)(int)result[key] : result[key];
                    }
                }
                reply["ev"] = new List<object> { finish };
            }
            answers.Answer(rc, command, reply);
            answers.SendRating(rc, reply);
            Program.Log("socket: {0} sq={1} uniqid={2}: rs true{3}", rc, reply["sq"], Get(command, "uniqid"),
                rc == "auth" ? " and userInfo" : result != null ? " and fight_finish, winner " + Get(result, "winner") : "");
            return reply;
        }

        private static void Send(Stream stream, Dictionary<string, object> message)
        {
            var body = new MemoryStream();
            Amf3.Write(body, message);
            byte[] frame = new byte[4 + body.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)body.Length)).CopyTo(frame, 0);
            body.ToArray().CopyTo(frame, 4);
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        private static string Get(Dictionary<string, object> command, string key)
        {
            object value;
            return command.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }
    }
}
