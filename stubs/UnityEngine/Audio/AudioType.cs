// Stand-in for the engine's UnityEngine.AudioType.
namespace UnityEngine
{
    public enum AudioType
    {
        WAV = 20
    }
}
