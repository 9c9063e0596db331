// Stand-in for the engine's UnityEngine.Audio.AudioMixer: keeps exposed parameters and the current snapshot.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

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

        // Groups come from the mixer asset, which the stand-in has none of.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return new AudioMixerGroup[0];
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
