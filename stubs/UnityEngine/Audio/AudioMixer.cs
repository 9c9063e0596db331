// Stand-in for the engine's UnityEngine.Audio.AudioMixer: keeps exposed parameters, groups and snapshots.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> _snapshots = new List<AudioMixerSnapshot>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerUpdateMode updateMode { get; set; }

        internal AudioMixerSnapshot currentSnapshot { get; private set; }

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _parameters.TryGetValue(name, out value);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in _groups)
            {
                if (string.IsNullOrEmpty(subPath) || group.name.Contains(subPath))
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }

        // The snapshot with the largest weight becomes current.
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            AudioMixerSnapshot best = null;
            float bestWeight = float.MinValue;
            for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
            {
                if (snapshots[i] != null && weights[i] > bestWeight)
                {
                    best = snapshots[i];
                    bestWeight = weights[i];
                }
            }
            if (best != null)
            {
                currentSnapshot = best;
            }
        }
    }
}
