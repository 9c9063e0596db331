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
        public const string SessionKey = "local";

        private readonly TcpListener _listener;
        private readonly string _userFile;
        private readonly string _answers;

        public SocketEndpoint(int port, string userFile)
        {
            _listener = new TcpListener(IPAddress.Parse(Program.Host), port);
            _userFile = userFile;
            _answers = Path.Combine(Path.GetDirectoryName(userFile), "answers");
            UserId = Convert.ToString(Program.ReadJsonFile(userFile)["uid"]);
        }

        public static string UserId { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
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
                        byte[] reply = Reply((Dictionary<string, object>)Amf3.Read(body));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception e)
                {
                    Program.Log("socket error {0}", e.Message);
                }
            }
            Program.Log("socket: client disconnected");
        }

        private byte[] Reply(Dictionary<string, object> command)
        {
            string rc = Get(command, "rc");
            var reply = new Dictionary<string, object>
            {
                {"sq", Get(command, "sq")},
                {"rs", true},
                {"tm", (double)DateTimeOffset.UtcNow.ToUnixTimeSeconds()}
            };
            if (command.ContainsKey("uniqid"))
            {
                reply["uniqid"] = Get(command, "uniqid");
            }
            if (rc == "auth")
            {
                var userInfo = Program.ReadJsonFile(_userFile);
                userInfo["ec"] = "userInfo";
                reply["ev"] = new List<object> { userInfo };
            }
            // A command's data, where data/answers has a file for it.
            string answer = Path.Combine(_answers, rc + ".json");
            if (File.Exists(answer))
            {
                reply["data"] = Program.ReadJsonFile(answer);
            }
            // A local fight's finish: its fight_finish event with the outcome sent, and no reward.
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
            Program.Log("socket: {0} sq={1} uniqid={2}: rs true{3}", rc, reply["sq"], Get(command, "uniqid"), rc == "auth" ? " and userInfo" : result != null ? " and fight_finish, winner " + Get(result, "winner") : "");

            var body = new MemoryStream();
            Amf3.Write(body, reply);
            byte[] frame = new byte[4 + body.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)body.Length)).CopyTo(frame, 0);
            body.ToArray().CopyTo(frame, 4);
            return frame;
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
