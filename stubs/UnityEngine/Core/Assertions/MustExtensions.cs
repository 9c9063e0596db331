// Stand-in for the engine's UnityEngine.Assertions.Must namespace (src names it in using lines only); a marker.
namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions
    {
    }
}
