// Stand-in for the engine's UnityEngine.Audio.AudioMixerUpdateMode.
namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1
    }
}
