/*
 * Fades audio mixer float parameters along animation curves, with one coroutine per parameter
 * name. Init must supply the settings storage and the mixer before any fade starts.
 * StartFrequencyCutoff drops or replaces a request according to the running fade's type, and
 * otherwise stores the new ChannelCutoff under its parameter name. Each ChannelCutoff records a
 * resting DropValue and an offset that shifts its curve. The coroutine writes the shifted curve
 * each frame and may snap the parameter back to the resting value. On destroy every stored
 * parameter is reset to its DropValue.
 */
using Assets.Scripts.Common;
using ServerSide.Time;
using System;
using System.Collections.Generic;
using Tools;
using UnityEngine;
using UnityEngine.Audio;

namespace GamePlay.Audio
{
    public class MixerChannelsLowpassManager : MonoBehaviour
    {
        private SoundSettingsStorage _soundSettings;
        private AudioMixer _audioMixer;
        /// <summary>
        /// Holds the latest cutoff started for each parameter name, including cutoffs whose fade
        /// has finished.
        /// </summary>
        private Dictionary<string, ChannelCutoff> _channelsCutoffStorage = new Dictionary<string, ChannelCutoff>();

        public void Init(SoundSettingsStorage soundSettingsStorage, AudioMixer audioMixer)
        {
            _soundSettings = soundSettingsStorage;
            _audioMixer = audioMixer;
        }

        public void StartFrequencyCutoff(ChannelCutoff cutoff)
        {
            if (_channelsCutoffStorage.TryGetValue(cutoff.LowpassParameterName, out var lastCutoff))
            {
                // A request with a lower enum value than the running one is ignored, so Reanim
                // beats Stun beats SlowMotion; equal types replace each other. A finished fade
                // blocks nothing.
                if (cutoff.CutoffType < lastCutoff.CutoffType && lastCutoff.CutoffCoroutine != null)
                {
                    return;
                }

                if (lastCutoff.CutoffCoroutine != null)
                {
                    StopCoroutine(lastCutoff.CutoffCoroutine);
                }

                // A replacing cutoff inherits the earlier DropValue, so the resting value stays
                // the one first read from the mixer rather than a mid-fade value.
                cutoff.Init(lastCutoff);
            }
            else
            {
                cutoff.Init(_audioMixer);
            }

            // Storing the coroutine lets a later request for the same parameter stop it.
            cutoff.CutoffCoroutine = StartCoroutine(ChangeCutoffFreqByCurve(cutoff));
        }

        private System.Collections.IEnumerator ChangeCutoffFreqByCurve(ChannelCutoff cutoff)
        {
            string parameterName = cutoff.LowpassParameterName;
            // Unity runs a coroutine up to its first yield inside StartCoroutine, so this entry
            // exists before StartFrequencyCutoff returns.
            _channelsCutoffStorage[parameterName] = cutoff;

            AnimationCurve curve = cutoff.FadeCurve;
            float duration = curve.GetDuration();

            float startTime = GameTime.Time;
            float finishTime = startTime + duration;

            // The fade stops early as soon as GetSoundState returns false.
            while (GameTime.Time < finishTime && _soundSettings.GetSoundState())
            {
                float playingTime = GameTime.Time - startTime;
                _audioMixer.SetFloat(parameterName, cutoff.EvaluateWithOffset(playingTime));
                yield return null;
            }

            if (!_soundSettings.GetSoundState())
            {
                // When sound is off, the parameter is left at the curve's start value plus the
                // offset.
                _audioMixer.SetFloat(parameterName, cutoff.EvaluateWithOffset(0));
            }

            // A rising curve, whose end is above its start, ends by snapping the parameter back to
            // the resting DropValue.
            if (cutoff.ShouldDropOnStop())
            {
                _audioMixer.SetFloat(parameterName, cutoff.DropValue);
            }

            // A null coroutine marks the fade as finished.
            cutoff.CutoffCoroutine = null;
        }

        private void OnDestroy()
        {
            foreach (ChannelCutoff channelCutoff in _channelsCutoffStorage.Values)
            {
                // Each parameter returns to the value read from the mixer when its first cutoff
                // was initialised.
                _audioMixer.SetFloat(channelCutoff.LowpassParameterName, channelCutoff.DropValue);
            }
        }

        [Serializable]
        public class ChannelCutoff
        {
            public string LowpassParameterName;
            public FrequencyCutoffType CutoffType;
            public AnimationCurve FadeCurve;
            public Coroutine CutoffCoroutine;

            public float DropValue
            {
                get
                {
                    return _dropValue;
                }
            }

            public void Init(AudioMixer audioMixer)
            {
                // Only the first Init of either overload takes effect, so a reused ChannelCutoff
                // keeps its first DropValue and offset.
                if (_initialized)
                {
                    return;
                }

                _initialized = true;

                audioMixer.GetFloat(LowpassParameterName, out _dropValue);

                float startValue = FadeCurve.Evaluate(0f);
                // With a mixer value of 22000 and a curve starting at 1000, the offset is 21000,
                // so the shifted curve begins exactly at the current mixer value.
                _snapshotOffset = _dropValue - startValue;

                Debug.LogFormat("<color=blue>Init: {0}/{1}</color>", _dropValue, _snapshotOffset);
            }

            public void Init(ChannelCutoff cutoff)
            {
                if (_initialized)
                {
                    return;
                }

                _initialized = true;

                _dropValue = cutoff.DropValue;

                // Here the offset aligns the curve's value at the end of its duration with the
                // inherited resting value.
                float startValue = FadeCurve.Evaluate(FadeCurve.GetDuration());
                // With an inherited DropValue of 22000 and a curve ending at 5000, the offset is
                // 17000, so the shifted curve ends at 22000.
                _snapshotOffset = _dropValue - startValue;

                Debug.LogFormat("<color=blue>Init: {0}/{1}</color>", _dropValue, _snapshotOffset);
            }

            public bool ShouldDropOnStop()
            {
                float startValue = FadeCurve.Evaluate(0f);
                float endValue = FadeCurve.Evaluate(FadeCurve.GetDuration());

                return startValue < endValue;
            }

            public float EvaluateWithOffset(float time)
            {
                return FadeCurve.Evaluate(time) + _snapshotOffset;
            }

            private float _dropValue;
            private float _snapshotOffset;
            private bool _initialized;
        }

        public enum FrequencyCutoffType
        {
            None,
            SlowMotion,
            Stun,
            Reanim
        }
    }
}
