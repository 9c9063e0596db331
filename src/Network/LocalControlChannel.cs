using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Network
{
    /// <summary>
    /// Control channel of a server run on a developer machine: it listens on the given port and
    /// each tool that connects sends one start request, served by a LocalClient.
    /// </summary>
    public class LocalControlChannel : IControlChannel
    {
        private TcpListener _listener;

        public void Start(string host, int port, Dictionary<string, object> context)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();

            var listener = _listener;
            var thread = new Thread(() => Listen(listener));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Update()
        {
        }

        private void Listen(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new LocalClient(client);
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (System.InvalidOperationException)
            {
                // The listener was stopped between two accepts.
            }
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }
    }
}
