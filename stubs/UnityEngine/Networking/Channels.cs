// Stand-in for the engine's UnityEngine.Networking.Channels (UNet).
namespace UnityEngine.Networking
{
    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }
}
