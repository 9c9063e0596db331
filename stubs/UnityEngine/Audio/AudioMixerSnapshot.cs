// Stand-in for the engine's UnityEngine.Audio.AudioMixerSnapshot.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; private set; }
    }
}
