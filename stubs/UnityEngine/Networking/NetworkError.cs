// Stand-in for the engine's UnityEngine.Networking.NetworkError (UNet transport).
namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        Ok = 0,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        DNSFailure = 11
    }
}
