// Stand-in engine internals (UNet transport): a link between a client and the server of the same process; packets are handed over in memory.
namespace UnityEngine.Networking
{
    internal class LoopbackLink : NetworkLink
    {
        private LoopbackLink _peer;
        private NetworkConnection _peerConnection;
        private bool _closed;

        internal static void Pair(NetworkConnection a, NetworkConnection b)
        {
            LoopbackLink linkA = new LoopbackLink();
            LoopbackLink linkB = new LoopbackLink();
            linkA._peer = linkB;
            linkA._peerConnection = b;
            linkB._peer = linkA;
            linkB._peerConnection = a;
            a.Link = linkA;
            b.Link = linkB;
        }

        internal override bool IsOpen
        {
            get { return !_closed; }
        }

        internal override bool IsClosed
        {
            get { return _closed; }
        }

        internal override bool Send(byte channelId, byte[] packet)
        {
            if (_closed)
            {
                return false;
            }
            _peerConnection.EnqueuePacket(channelId, packet);
            return true;
        }

        internal override void Poll(NetworkConnection connection)
        {
        }

        internal override void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            if (!_peer._closed)
            {
                _peer._closed = true;
                _peer.CloseError = NetworkError.Ok;
            }
        }
    }
}
