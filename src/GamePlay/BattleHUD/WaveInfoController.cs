/*
 * Shows and hides the wave labels and countdown when wave-spawn commands arrive on the command
 * stream. Each monster or final wave marks a special wave, shows the labels, tints the countdown
 * and plays the matching animation and sound, then starts a countdown. When that countdown
 * completes, it clears the flag and hides the labels. Other wave types hide the labels only while
 * no special wave is marked, so an ordinary wave arriving mid-countdown leaves them visible.
 */
using System;
using Assets.Scripts.Common;
using Common.AnimationUtils;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
    public class WaveInfoController : MonoBehaviour
    {
        [SerializeField] private GameObject _labelsContainer;
        [SerializeField] private AnimatorWrapper _animator;
        [SerializeField] private AnimationMachine _monsterWaveAnimationMachine;
        [SerializeField] private FinalWaveCountdownTimer _countdownTimer;
        [SerializeField] private AudioSource _monsterWaveAudioSource;
        [SerializeField] private AudioSource _finalWaveAudioSource;

        [SerializeField] private Color _finalWaveTimerColor = new Color(213 / 255f, 67 / 255f, 64 / 255f);
        [SerializeField] private Color _monsterWaveTimerColor = new Color(196 / 255f, 102 / 255f, 216 / 255f);
        
        /// <summary>
        /// Set at the start of a monster or final wave and cleared only by the countdown's
        /// completion callback; it keeps the default branch from hiding labels during a special
        /// wave.
        /// </summary>
        private bool _isSpecialWave;
        private IDisposable _subscription;

        private void OnEnable()
        {
            // Subscribed per enable and released in OnDisable, so waves that arrive while this
            // object is disabled are not handled.
            _subscription = CommandsStreams.Main.Subscribe<SpawnNextWaveAdditionalData>(
                "Connector.spawnNextWaveAdditional", OnSpawnNextWave);
            // Puts the wave animation machine back to its initial UI state every time the HUD is
            // enabled.
            _monsterWaveAnimationMachine.PlayByTag(AnimationTagsManager.TagsUI.INIT);
        }

        private void OnSpawnNextWave(SpawnNextWaveAdditionalData waveData)
        {
            switch (waveData.WaveType)
            {
                case WaveTypes.monster:
                case WaveTypes.final:
                    _isSpecialWave = true;
                    _labelsContainer.SetActive(true);

                    var isFinal = waveData.WaveType == WaveTypes.final;
                    
                    if (isFinal)
                    {
                        _countdownTimer.SetTintColor(_finalWaveTimerColor);
                        _monsterWaveAnimationMachine.PlayByTag(AnimationTagsManager.TagsUI.FINAL_WAVE);
                        CommandsStreams.Main.OnNext("SoundManager.PlayByManager", _finalWaveAudioSource);
                    }
                    else
                    {
                        _countdownTimer.SetTintColor(_monsterWaveTimerColor);
                        _monsterWaveAnimationMachine.PlayByTag(AnimationTagsManager.TagsUI.MONSTER_WAVE);
                        CommandsStreams.Main.OnNext("SoundManager.PlayByManager", _monsterWaveAudioSource);
                    }

                    // The callback clears the flag and hides the labels, which lets later ordinary
                    // waves hide them again.
                    _countdownTimer.StartCountdown(waveData.WaveTimeout, () =>
                    {
                        _isSpecialWave = false;
                        _labelsContainer.SetActive(false);
                    });
                    break;
                default:
                    // Example: a monster wave starts its countdown, then a normal wave arrives;
                    // _isSpecialWave is still true, so the labels stay up until the countdown
                    // ends.
                    if (!_isSpecialWave) _labelsContainer.SetActive(false);
                    break;
            }
        }

        private void OnDisable()
        {
            // Pairs with the subscription made in OnEnable, so repeated enable and disable cycles
            // do not stack handlers.
            Utils.DisposeAndSetNull(ref _subscription);
        }
    }
}
