// Stand-in for the engine's UnityEngine.AudioRolloffMode.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
    }
}
