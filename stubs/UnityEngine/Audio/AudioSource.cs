// Stand-in for the engine's UnityEngine.AudioSource: tracks play state against the clip length; makes no sound.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _pausedAt;
        private float _scheduledStart;

        public AudioClip clip { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public int priority { get; set; } = 128;

        public float panStereo { get; set; }

        public float spatialBlend { get; set; }

        public bool spatialize { get; set; }

        public bool spatializePostEffects { get; set; }

        public float reverbZoneMix { get; set; } = 1f;

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public float spread { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public bool ignoreListenerPause { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        /// <summary>
        /// Position comes from Time.unscaledTime times the absolute pitch, not from an audio clock,
        /// so a negative pitch still counts forward where Unity plays the clip backward.
        /// </summary>
        private float Elapsed
        {
            get
            {
                float now = _paused ? _pausedAt : Time.unscaledTime;
                return (now - _startTime) * System.Math.Abs(pitch);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || clip == null)
                {
                    return false;
                }
                if (Time.unscaledTime < _scheduledStart)
                {
                    return true;
                }
                return loop || Elapsed < clip.length;
            }
        }

        public float time
        {
            get
            {
                if (!_playing || clip == null || clip.length <= 0f)
                {
                    return 0f;
                }
                float t = System.Math.Max(0f, Elapsed);
                return loop ? t % clip.length : System.Math.Min(t, clip.length);
            }
            set
            {
                float p = System.Math.Abs(pitch) > 0f ? System.Math.Abs(pitch) : 1f;
                _startTime = (_paused ? _pausedAt : Time.unscaledTime) - value / p;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set
            {
                if (clip != null && clip.frequency > 0)
                {
                    time = (float)value / clip.frequency;
                }
            }
        }

        /// <summary>
        /// Without a clip, Play leaves the source stopped; volume, mute, spatial and mixer settings
        /// are only stored and never read in this stub.
        /// </summary>
        public void Play()
        {
            _playing = clip != null;
            _paused = false;
            _startTime = Time.unscaledTime;
            _scheduledStart = 0f;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (_playing && !_paused)
            {
                _paused = true;
                _pausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _startTime += Time.unscaledTime - _pausedAt;
                _paused = false;
            }
        }

        internal override void OnEngineEnable()
        {
            base.OnEngineEnable();
            if (playOnAwake && clip != null && !_playing)
            {
                Play();
            }
        }

        internal override void OnEngineDisable()
        {
            base.OnEngineDisable();
            Stop();
        }
    }
}
