// Stand-in for the engine's UnityEngine.Playables.PlayableDirector: runs its clock over the asset's duration and raises played, paused and stopped.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private PlayState _state = PlayState.Paused;
        private double _time;
        private float _lastSample;
        private int _run;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> paused;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        public bool playOnAwake { get; set; } = true;

        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;

        public double initialTime { get; set; }

        public PlayableGraph playableGraph { get; private set; }

        public double duration
        {
            get { return playableAsset != null ? playableAsset.duration : 0.0; }
        }

        public PlayState state
        {
            get { return _state; }
        }

        public double time
        {
            get
            {
                Advance();
                return _time;
            }
            set { _time = value; }
        }

        private float Now
        {
            // The DSPClock mode reads the unscaled game time here, while Unity drives that mode
            // from the audio system's clock.
            get { return timeUpdateMode == DirectorUpdateMode.UnscaledGameTime || timeUpdateMode == DirectorUpdateMode.DSPClock ? Time.unscaledTime : Time.time; }
        }

        // Moves the clock; at the end the director stops, holds or loops as its wrap mode says.
        private void Advance()
        {
            float now = Now;
            if (_state == PlayState.Playing && timeUpdateMode != DirectorUpdateMode.Manual && now > _lastSample)
            {
                _time += now - _lastSample;
                double length = duration;
                if (_time >= length)
                {
                    switch (extrapolationMode)
                    {
                        case DirectorWrapMode.Loop:
                            _time = length > 0.0 ? _time % length : 0.0;
                            break;
                        case DirectorWrapMode.Hold:
                            _time = length;
                            break;
                        default:
                            _lastSample = now;
                            Stop();
                            return;
                    }
                }
            }
            _lastSample = now;
        }

        public void Play()
        {
            if (_state == PlayState.Playing)
            {
                return;
            }
            if (!playableGraph.IsValid())
            {
                playableGraph = PlayableGraph.Create(name);
                _time = initialTime;
            }
            _lastSample = Now;
            _state = PlayState.Playing;
            int run = ++_run;
            EngineLoop.AddPoller(() =>
            {
                if (run != _run || _state != PlayState.Playing)
                {
                    return true;
                }
                Advance();
                return _state != PlayState.Playing;
            });
            if (played != null)
            {
                played(this);
            }
        }

        public void Pause()
        {
            if (_state != PlayState.Playing)
            {
                return;
            }
            Advance();
            _state = PlayState.Paused;
            if (paused != null)
            {
                paused(this);
            }
        }

        public void Stop()
        {
            bool wasActive = playableGraph.IsValid();
            _state = PlayState.Paused;
            _run++;
            _time = initialTime;
            if (wasActive)
            {
                playableGraph.Destroy();
                playableGraph = new PlayableGraph();
                if (stopped != null)
                {
                    stopped(this);
                }
            }
        }

        internal override void OnEngineEnable()
        {
            base.OnEngineEnable();
            if (playOnAwake)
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
