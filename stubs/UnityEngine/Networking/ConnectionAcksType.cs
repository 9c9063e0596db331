// Stand-in for the engine's UnityEngine.Networking.ConnectionAcksType (UNet transport).
namespace UnityEngine.Networking
{
    public enum ConnectionAcksType
    {
        Acks32 = 1,
        Acks128 = 4
    }
}
