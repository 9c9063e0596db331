// Stand-in engine internals (UNet transport): a TCP link; each packet goes as [int length][byte channel][bytes].
using System;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Frames go over a TCP stream in this stub, while UNet's NetworkTransport sends over UDP with
    /// its own reliable and unreliable channels.
    /// </summary>
    internal class SocketLink : NetworkLink
    {
        private readonly Socket _socket;
        private readonly float _connectDeadline;
        private bool _connected;
        private bool _closed;
        private byte[] _received = new byte[4096];
        private int _receivedCount;

        // An accepted server-side socket: open at once.
        internal SocketLink(Socket socket)
        {
            _socket = socket;
            _socket.Blocking = false;
            _socket.NoDelay = true;
            _connected = true;
        }

        // A client socket that connects without blocking; Poll finishes the connect or gives up after the timeout.
        internal SocketLink(string host, int port, uint connectTimeoutMs)
        {
            _connectDeadline = Time.unscaledTime + connectTimeoutMs / 1000f;
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                try
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(host);
                    address = addresses.Length > 0 ? addresses[0] : null;
                }
                catch (SocketException)
                {
                    address = null;
                }
            }
            if (address == null)
            {
                _closed = true;
                CloseError = NetworkError.DNSFailure;
                return;
            }
            _socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _socket.Blocking = false;
            _socket.NoDelay = true;
            try
            {
                _socket.Connect(new IPEndPoint(address, port));
                _connected = true;
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode != SocketError.WouldBlock && e.SocketErrorCode != SocketError.InProgress)
                {
                    Fail(NetworkError.Timeout);
                }
            }
        }

        internal override bool IsOpen
        {
            get { return _connected && !_closed; }
        }

        internal override bool IsClosed
        {
            get { return _closed; }
        }

        internal string RemoteAddress
        {
            get
            {
                IPEndPoint endPoint = _socket == null ? null : _socket.RemoteEndPoint as IPEndPoint;
                return endPoint == null ? string.Empty : endPoint.Address.ToString();
            }
        }

        private void Fail(NetworkError error)
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            CloseError = error;
            try
            {
                _socket.Close();
            }
            catch (SocketException)
            {
            }
        }

        internal override bool Send(byte channelId, byte[] packet)
        {
            if (!IsOpen)
            {
                return false;
            }
            byte[] frame = new byte[packet.Length + 5];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), packet.Length + 1);
            frame[4] = channelId;
            Array.Copy(packet, 0, frame, 5, packet.Length);
            try
            {
                int sent = 0;
                while (sent < frame.Length)
                {
                    try
                    {
                        sent += _socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode != SocketError.WouldBlock)
                        {
                            throw;
                        }
                        _socket.Poll(1000, SelectMode.SelectWrite);
                    }
                }
                return true;
            }
            catch (SocketException)
            {
                Fail(NetworkError.Timeout);
                return false;
            }
        }

        internal override void Poll(NetworkConnection connection)
        {
            if (_closed)
            {
                return;
            }
            if (!_connected)
            {
                if (_socket.Poll(0, SelectMode.SelectError))
                {
                    Fail(NetworkError.Timeout);
                }
                else if (_socket.Poll(0, SelectMode.SelectWrite))
                {
                    _connected = true;
                }
                else if (Time.unscaledTime > _connectDeadline)
                {
                    Fail(NetworkError.Timeout);
                }
                return;
            }
            try
            {
                while (true)
                {
                    if (_receivedCount == _received.Length)
                    {
                        Array.Resize(ref _received, _received.Length * 2);
                    }
                    int read;
                    try
                    {
                        read = _socket.Receive(_received, _receivedCount, _received.Length - _receivedCount, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode == SocketError.WouldBlock)
                        {
                            break;
                        }
                        throw;
                    }
                    if (read == 0)
                    {
                        ReadFrames(connection);
                        Fail(NetworkError.Ok);
                        return;
                    }
                    _receivedCount += read;
                }
            }
            catch (SocketException)
            {
                ReadFrames(connection);
                Fail(NetworkError.Timeout);
                return;
            }
            ReadFrames(connection);
        }

        private void ReadFrames(NetworkConnection connection)
        {
            int offset = 0;
            while (_receivedCount - offset >= 4)
            {
                int length = BitConverter.ToInt32(_received, offset);
                if (_receivedCount - offset - 4 < length)
                {
                    break;
                }
                byte channelId = _received[offset + 4];
                byte[] packet = new byte[length - 1];
                Array.Copy(_received, offset + 5, packet, 0, length - 1);
                connection.EnqueuePacket(channelId, packet);
                offset += 4 + length;
            }
            if (offset > 0)
            {
                Array.Copy(_received, offset, _received, 0, _receivedCount - offset);
                _receivedCount -= offset;
            }
        }

        internal override void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            CloseError = NetworkError.Ok;
            try
            {
                if (_connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (SocketException)
            {
            }
            _socket.Close();
        }
    }
}
