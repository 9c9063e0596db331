// Stand-in for the engine's UnityEngine.Assertions namespace (src names it in using lines only); its Assert class, reduced to a marker.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
