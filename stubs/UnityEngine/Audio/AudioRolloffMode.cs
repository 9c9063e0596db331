// Stand-in for the engine's UnityEngine.AudioRolloffMode.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }
}
