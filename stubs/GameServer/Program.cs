// Stand-in for the game's server: the auth endpoint, the storage files and the esrv socket, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public const string Host = "127.0.0.1";

        public static Matchmaking Matchmaking;

        // Arguments: --http-port 8780 --socket-port 8781 --data <folder> --min-version <the lowest client version signed in, 0>,
        // and where a fight server runs:
        // --fight-server 127.0.0.1:<UNet port> --fight-control <control channel port> [--pvp-bot <bot id>], or instead of
        // --fight-control, --fight-proxy <port> that the fight server run without -local connects to.
        public static void Main(string[] args)
        {
            int httpPort = int.Parse(Argument(args, "--http-port", "8780"));
            int socketPort = int.Parse(Argument(args, "--socket-port", "8781"));
            string data = Argument(args, "--data", Path.Combine(AppContext.BaseDirectory, "data"));
            HttpEndpoint.MinVersion = int.Parse(Argument(args, "--min-version", "0"));

            string fightServer = Argument(args, "--fight-server", null);
            if (fightServer != null)
            {
                Matchmaking = new Matchmaking(fightServer, int.Parse(Argument(args, "--fight-control", "7777")), Path.Combine(data, "user.json"), Argument(args, "--pvp-bot", null),
                    int.Parse(Argument(args, "--fight-proxy", "0")));
            }
            var socket = new SocketEndpoint(socketPort, Path.Combine(data, "user.json"));
            var http = new HttpEndpoint(httpPort, socketPort, data);
            http.Start();
            socket.Start();
            Console.WriteLine("Game server: auth http://{0}:{1}/proj/auth.php, esrv socket {0}:{2}, data {3}", Host, httpPort, socketPort, data);
            Console.WriteLine("Ctrl+C stops it; a line <event> [<json>] (e.g. reset, or newsUpdate {}) pushes that event to the connected clients");
            new Thread(ReadEvents) { IsBackground = true }.Start();
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            http.Stop();
            socket.Stop();
        }

        // Each console line names an event and may give its fields as a JSON object: techWorks {"techWorkExpire": 2000000000}
        // (the tech works, which refuse each sign-in till then; 0 ends them).
        private static void ReadEvents()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                try
                {
                    var ev = space < 0 ? new Dictionary<string, object>() : (Dictionary<string, object>)FromJson(JsonDocument.Parse(line.Substring(space + 1)).RootElement);
                    ev["ec"] = space < 0 ? line : line.Substring(0, space);
                    if ((string)ev["ec"] == "techWorks")
                    {
                        HttpEndpoint.TechWorkExpire = ev.ContainsKey("techWorkExpire") ? Convert.ToInt64(ev["techWorkExpire"]) : 0;
                    }
                    SocketEndpoint.Push(ev);
                }
                catch (Exception e)
                {
                    Log("console: {0}: {1}", line, e.Message);
                }
            }
        }

        private static string Argument(string[] args, string name, string fallback)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
        }

        public static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args));
        }

        // JSON as plain values: Dictionary<string, object>, List<object>, string, long, double, bool, null.
        public static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long n;
                    return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static Dictionary<string, object> ReadJsonFile(string path)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return (Dictionary<string, object>)FromJson(document.RootElement);
            }
        }
    }
}
