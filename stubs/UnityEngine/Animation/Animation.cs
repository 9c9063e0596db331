// Stand-in for the engine's UnityEngine.Animation (legacy): its clips and their play state, advanced by the time that passes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();
        private float _lastSample = -1f;

        public AnimationClip clip { get; set; }

        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name]
        {
            get { return GetState(name); }
        }

        private AnimationState GetState(string name)
        {
            for (int i = 0; i < _states.Count; i++)
            {
                if (_states[i].name == name)
                {
                    return _states[i];
                }
            }
            if (clip != null && clip.name == name)
            {
                AnimationState state = new AnimationState(clip, name);
                _states.Add(state);
                return state;
            }
            return null;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = GetState(name);
            return state != null ? state.clip : null;
        }

        // Advances the enabled states by the time passed since the last look.
        private void Advance()
        {
            // Time moves only when Play or Sample calls this, not every frame as in Unity, so a
            // state's time and its end at a Once wrap stay stale between those calls.
            float now = Time.time;
            if (_lastSample >= 0f && now > _lastSample && enabled)
            {
                float dt = now - _lastSample;
                for (int i = 0; i < _states.Count; i++)
                {
                    AnimationState state = _states[i];
                    if (!state.enabled)
                    {
                        continue;
                    }
                    state.time += dt * state.speed;
                    WrapMode mode = state.wrapMode;
                    if (state.length > 0f && state.time >= state.length && (mode == WrapMode.Once || mode == WrapMode.Default))
                    {
                        state.time = 0f;
                        state.enabled = false;
                    }
                }
            }
            _lastSample = now;
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            return Play(clip.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            Advance();
            AnimationState target = GetState(animation);
            if (target == null)
            {
                return false;
            }
            for (int i = 0; i < _states.Count; i++)
            {
                AnimationState state = _states[i];
                if (state != target && (mode == PlayMode.StopAll || state.layer == target.layer))
                {
                    state.enabled = false;
                    state.time = 0f;
                }
            }
            if (!target.enabled)
            {
                target.time = 0f;
            }
            target.enabled = true;
            target.weight = 1f;
            return true;
        }

        public void Stop()
        {
            for (int i = 0; i < _states.Count; i++)
            {
                _states[i].enabled = false;
                _states[i].time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = GetState(name);
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Sample()
        {
            // Unlike Unity's Sample, which applies the current state without moving time, this
            // only advances the states' time and applies nothing to the object.
            Advance();
        }

        internal override void OnEngineEnable()
        {
            base.OnEngineEnable();
            _lastSample = Time.time;
            if (playAutomatically && clip != null)
            {
                Play();
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (clip != null)
            {
                GetState(clip.name);
            }
            return new List<AnimationState>(_states).GetEnumerator();
        }
    }
}
