// Stand-in for the engine's UnityEngine.Networking.ConnectionAcksType (UNet transport).
namespace UnityEngine.Networking
{
    public enum ConnectionAcksType
    {
        Acks32 = 1,
        Acks64 = 2,
        Acks96 = 3,
        Acks128 = 4
    }
}
