// Stand-in for the engine's UnityEngine.Audio.AudioMixerGroup.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
