// Stand-in for the engine's UnityEngine.Audio.AudioMixerSnapshot.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
    }
}
