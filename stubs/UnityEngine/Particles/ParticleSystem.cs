// Stand-in for the engine's UnityEngine.ParticleSystem: holds its settings and play state against its duration; simulates nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        private readonly List<Particle> _particles = new List<Particle>();
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _pausedTime;
        private float _simulatedTime;
        private bool _simulated;

        internal float _duration = 5f;
        internal bool _loop = true;
        internal MinMaxCurve _startDelay = new MinMaxCurve(0f);
        internal MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        internal bool _startSize3D;
        internal MinMaxCurve _startSize = new MinMaxCurve(1f);
        internal MinMaxCurve _startSizeY = new MinMaxCurve(1f);
        internal MinMaxCurve _startSizeZ = new MinMaxCurve(1f);
        internal MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        internal float _simulationSpeed = 1f;
        internal int _maxParticles = 1000;
        internal float _shapeAngle = 25f;
        internal Vector3 _shapePosition;

        public bool isPlaying
        {
            // A non-looping system stops counting as playing here once its duration plus the
            // largest start lifetime and start delay has passed, as a fixed estimate. Unity keeps
            // it playing until its last live particle has died.
            get { return _playing && !_paused && (_loop || Elapsed < _duration + _startLifetime.constantMax + _startDelay.constantMax); }
        }

        private float Elapsed
        {
            get
            {
                if (_simulated)
                {
                    return _simulatedTime;
                }
                float now = _paused ? _pausedTime : Time.time;
                return (now - _startTime) * _simulationSpeed;
            }
        }

        public float time
        {
            get { return _playing || _paused ? (_loop && _duration > 0f ? Elapsed % _duration : Mathf.Min(Elapsed, _duration)) : 0f; }
            set
            {
                _startTime = Time.time - value / (_simulationSpeed > 0f ? _simulationSpeed : 1f);
                _simulatedTime = value;
            }
        }

        /// <summary>
        /// The seed is only stored here and nothing reads it, while Unity seeds the system's random
        /// emission with it.
        /// </summary>
        public uint randomSeed { get; set; }

        public int maxParticles
        {
            get { return _maxParticles; }
            set { _maxParticles = value; }
        }

        public float startDelay
        {
            get { return _startDelay.constant; }
            set { _startDelay = new MinMaxCurve(value); }
        }

        public float startLifetime
        {
            get { return _startLifetime.constant; }
            set { _startLifetime = new MinMaxCurve(value); }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
            {
                return new[] { this };
            }
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.PlaySelf();
            }
        }

        private void PlaySelf()
        {
            if (_paused)
            {
                _startTime += Time.time - _pausedTime;
                _paused = false;
            }
            else if (!isPlaying)
            {
                _startTime = Time.time;
            }
            _simulated = false;
            _playing = true;
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps._paused = false;
                ps._playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    ps._particles.Clear();
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps._playing && !ps._paused)
                {
                    ps._pausedTime = Time.time;
                    ps._paused = true;
                }
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps._particles.Clear();
            }
        }

        // Moves the system's clock and leaves it paused there, as the engine does.
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps._simulatedTime = restart ? t : ps.Elapsed + t;
                ps._simulated = true;
                ps._playing = true;
                ps._paused = true;
                ps._pausedTime = Time.time;
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
            {
                // Every emitted particle starts at the transform's position, with the largest
                // lifetime and size and the single color, with no velocity or randomness, and is
                // never aged or moved afterwards. Unity places particles by the shape module and
                // simulates them.
                Particle p = new Particle();
                p.position = transform.position;
                p.startLifetime = _startLifetime.constantMax;
                p.remainingLifetime = p.startLifetime;
                p.startSize = _startSize.constantMax;
                p.startColor = _startColor.color;
                _particles.Add(p);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                _particles.Add(particles[i]);
            }
        }
    }
}
