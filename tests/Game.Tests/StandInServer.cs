using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GameServer;
using ServerSide;
using Tools.Logger;

namespace Game.Tests
{
    // The game server's stand-in on free ports of this machine, with its data folder as the test's output holds it (or
    // another data folder or user file), and the client's auth URL pointed at it. Its HTTP port is the same for the
    // whole run: the game's log uploader keeps the address of the first server it uploads to.
    sealed class StandInServer : IDisposable
    {
        internal static readonly int HttpPort = FreePort();

        // The dev tools' fixed host (which the dumps' importer reads once) is this server too.
        static StandInServer()
        {
            Environment.SetEnvironmentVariable("GAME_DEV_URL", "http://127.0.0.1:" + HttpPort + "/");
        }

        readonly HttpEndpoint _http;
        readonly SocketEndpoint _socket;

        public StandInServer(string user = null, string data = null)
        {
            data = data ?? Path.Combine(AppContext.BaseDirectory, "data");
            // The logs an earlier test's game saved as it ended are not this test's: its start would upload them on a
            // thread that runs on past its end. They go once an earlier game's upload (such a thread, which holds the
            // uploader's lock) is done with them, or it would read a file deleted under it. The uploader keeps the host
            // that the auth names when it is first asked for.
            int httpPort = HttpPort;
            AuthServer.DomainName = "127.0.0.1:" + httpPort + "/";
            var uploading = (Mutex)typeof(LogsUploader).GetField("_mutex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LogsUploader.Instance);
            uploading.WaitOne();
            if (Directory.Exists(LogSaverBase.LogsFolder))
            {
                Array.ForEach(Directory.GetFiles(LogSaverBase.LogsFolder), File.Delete);
            }
            uploading.ReleaseMutex();
            // Nor is an earlier game's bank controller, which lives as long as the app and keeps the products of its storage.
            typeof(global::Tools.MRGS.MrgsBankController).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            int socketPort = FreePort();
            _http = new HttpEndpoint(httpPort, socketPort, data);
            _socket = new SocketEndpoint(socketPort, user ?? Path.Combine(data, "user.json"));
            _http.Start();
            _socket.Start();
            AuthServer.AuthUrl = "http://127.0.0.1:" + httpPort + "/proj/auth.php?format=js";
            // The device has seen the launch's letter (the data's chest-event letter 2, shown once), as a device keeps it.
            UnityEngine.PlayerPrefs.SetInt(global::UI.MailPopupController.PREFS_LETTER_SHOWN + "2", 1);
        }

        // A copy of the data folder that a test's server may write over (an import, a dump, an uploaded log).
        public static string DataCopy()
        {
            string from = Path.Combine(AppContext.BaseDirectory, "data");
            string copy = Path.Combine(Path.GetTempPath(), "standin-data-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, Path.GetRelativePath(from, file))));
                File.Copy(file, Path.Combine(copy, Path.GetRelativePath(from, file)));
            }
            return copy;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The game's connection to it ends too, as the auth server's OnDestroy closes it when the app ends: its threads would
        // run on into the next tests.
        public void Dispose()
        {
            AuthServerBehaviour.GetAuthServer()?.CurrentValue?.Close();
            _http.Stop();
            _socket.Stop();
        }
    }
}
