// Stand-in engine internals (UNet transport): the two ends a connection's packets travel between.
namespace UnityEngine.Networking
{
    internal abstract class NetworkLink
    {
        // True once the link can carry packets (at once for an in-process link, after the socket connects for TCP).
        internal abstract bool IsOpen { get; }

        // True once the link is over: closed by either side, refused or timed out.
        internal abstract bool IsClosed { get; }

        internal NetworkError CloseError { get; set; }

        internal abstract bool Send(byte channelId, byte[] packet);

        // Moves what has arrived into the connection's incoming queue.
        internal abstract void Poll(NetworkConnection connection);

        internal abstract void Close();
    }
}
