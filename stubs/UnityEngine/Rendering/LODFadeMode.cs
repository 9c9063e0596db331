// Stand-in for the engine's UnityEngine.LODFadeMode.
namespace UnityEngine
{
    public enum LODFadeMode
    {
        None = 0
    }
}
