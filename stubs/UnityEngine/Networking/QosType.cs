// Stand-in for the engine's UnityEngine.Networking.QosType (UNet transport).
namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        ReliableSequenced = 5
    }
}
