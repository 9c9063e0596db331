// Stand-in for the engine's UnityEngine.Networking.PlayerConnection namespace (src names it in a using line only); PlayerConnection reduced to a marker.
namespace UnityEngine.Networking.PlayerConnection
{
    public class PlayerConnection
    {
    }
}
