// Stand-in for the engine's UnityEngine.Networking.NetworkMessageDelegate (UNet).
namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
}
