using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using ServerSide;

namespace Game.Tests
{
    // The game server's stand-in on free ports of this machine, with its data folder as the test's output holds it (or
    // another user file), and the client's auth URL pointed at it.
    sealed class StandInServer : IDisposable
    {
        readonly HttpEndpoint _http;
        readonly SocketEndpoint _socket;

        public StandInServer(string user = null)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            int httpPort = FreePort();
            int socketPort = FreePort();
            _http = new HttpEndpoint(httpPort, socketPort, data);
            _socket = new SocketEndpoint(socketPort, user ?? Path.Combine(data, "user.json"));
            _http.Start();
            _socket.Start();
            AuthServer.AuthUrl = "http://127.0.0.1:" + httpPort + "/proj/auth.php?format=js";
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _http.Stop();
            _socket.Stop();
        }
    }
}
