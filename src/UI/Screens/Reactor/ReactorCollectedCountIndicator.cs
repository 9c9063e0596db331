/*
 * Shows how full the reactor is: a fill bar and an effect animator strength follow the collected
 * amount, inside a group that fades in once collection passes a threshold. One UpdateIndicator
 * coroutine drives this and is restarted whenever the collected count or the collect start time
 * changes. A resources-collected event instead runs DisableEffect, which drains the bar and
 * effect, fades the group out and keeps the main loop paused through _isEffectDisabling. The
 * legacy animator gets isNotEnoughRes from the group's hidden state, and isFull at full capacity
 * or max level.
 */
using System;
using System.Collections;
using Common.LegacyAnimator;
using ServerSide.Time;
using ServerSide.UserInfoComponents;
using Yarx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Reactor
{
    public class ReactorCollectedCountIndicator : MonoBehaviour
    {
        /// <summary>
        /// A fraction of capacity, not a percent, that must be collected before the indicator
        /// shows; 0.01 is one percent.
        /// </summary>
        [SerializeField] private float _showingPercent = 0.01f;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private float _maxCollectedForEffect = 0.35f;
        [SerializeField] private Image _collectedProgressBar;
        [SerializeField] private Animator _effectAnimator;
        [SerializeField] private float _disableEffectDuration = 1f;
        [SerializeField] private float _showOrHideIndicatorTime = 0.4f;
        
        private ServerSide.UserInfo _userInfo;
        private ReactorController _reactorController;
        private CompositeDisposable _subscriptions;
        private bool _isEffectDisabling;
        private bool _isInitialized;
        private float _lastEffectPower;
        private bool _isUpgradeIndicatorShown;
        private LegacyAnimator _animator;
		
        public bool IsHidden => Math.Abs(_canvasGroup.alpha) < Mathf.Epsilon;

        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
        }

        private void OnEnable()
        {
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("ReactorEvents.ResourcesCollected", OnResourcesCollected),
                userInfo.Buildings.ReactorController.Reactor.Collected
                .Subscribe(_ =>
                {
                    Restart();
                }),
                userInfo.Buildings.ReactorController.Reactor.StartCollectTime
                .Subscribe(_ =>
                {
                    Restart();
                })
            };
            Restart();
        }

        private void Restart()
        {
            // StopAllCoroutines also stops a running DisableEffect and any fade it started, so the
            // flag is cleared here or the main loop would stay paused.
            _isEffectDisabling = false;
            StopAllCoroutines();
            StartCoroutine(UpdateIndicator());
        }
        
        private bool Initialize()
        {
            if (_isInitialized)
            {
                return true;
            }

            // Until an auth server exists this returns false, and UpdateIndicator retries every
            // frame.
            var authServer = ServerSide.AuthServer.Get();
            if (authServer != null)
            {
                _isInitialized = true;
                _userInfo = authServer.UserInfo.CurrentValue;
                _reactorController = _userInfo.Buildings.ReactorController;
            }

            return _isInitialized;
        }

        private void OnDisable()
        {
            _subscriptions.Dispose();
        }

        public IEnumerator UpdateIndicator()
        {
            while (!Initialize())
            {
                yield return null;
            }
            
            _canvasGroup.alpha = CanShowReactorIndicator(_reactorController.Reactor) ? 1 : 0;
            UpdateIndicatorVisibility();
            UpdateUpgradeIndicatorState();
            while (true)
            {
                if (!_isEffectDisabling && _isInitialized)
                {
                    var reactor = _reactorController.Reactor;
                    if (reactor.ReactorSettings == null)
                    {
                        Debug.LogWarning("ReactorSettings not found.");
                        yield break;
                    }
                    // Time to fill one percent: capacity 1000 and income 200 per hour give 10
                    // units per percent and 10 / 200 * 3600 = 180 seconds.
                    float onePercentCount = (float)reactor.ReactorSettings.Capacity / 100;
                    float onePercentCollectSeconds = onePercentCount / reactor.ReactorSettings.IncomeResourcePerHour * 3600f;
                    if (IsHidden)
                    {
                        if (!CanShowReactorIndicator(reactor))
                        {
                            // With 0.4% collected and a 1% threshold, 0.006 remains, so the wait
                            // is 180 * 0.006 * 100 = 108 seconds before fading in.
                            var remainedPercentToShow = _showingPercent - GetCollectedPercent(reactor);
                            yield return new WaitForSeconds(onePercentCollectSeconds * remainedPercentToShow * 100);
                        }
                        
                        // When the collected share already meets the threshold, the fade-in starts
                        // at once.
                        yield return StartCoroutine(_canvasGroup.LerpAlpha(1, _showOrHideIndicatorTime));
                        UpdateUpgradeIndicatorState();
                    }

                    var collectedPercent = GetCollectedPercent(reactor);
                    _collectedProgressBar.fillAmount = collectedPercent;
                    //На эффект печи нужно получить 35% ресурсов
                    var effectPower = Mathf.Clamp01(collectedPercent / _maxCollectedForEffect);
                    SetEffectPower(effectPower);
                    // Refreshes once per percent of collection rather than every frame.
                    yield return new WaitForSeconds(onePercentCollectSeconds);
                }
                else
                {
                    // While DisableEffect runs, the loop idles frame by frame.
                    yield return null;
                }
            }
        }

        private void UpdateUpgradeIndicatorState()
        {
            if (!_isInitialized)
            {
                return;
            }
            // _isUpgradeIndicatorShown holds the last hidden state sent to isNotEnoughRes, and it
            // is re-sent only when that state changes.
            if (_isUpgradeIndicatorShown != IsHidden)
            {
                UpdateIndicatorVisibility();
            }

            var collectedPercent = GetCollectedPercent(_reactorController.Reactor);
            var isFull = Mathf.Approximately(collectedPercent, 1f) || _reactorController.IsMaxLevel();
            _animator.SetBool("isFull", isFull);
        }

        private void UpdateIndicatorVisibility()
        {
            _isUpgradeIndicatorShown = IsHidden;
            _animator.SetBool("isNotEnoughRes", _isUpgradeIndicatorShown);
        }

        private void SetEffectPower(float effectPower)
        {
            _lastEffectPower = effectPower;
            _effectAnimator.SetFloat("LabReactorState", effectPower);
        }

        private float GetCollectedPercent(ReactorInfo reactor)
        {
            // Returns a fraction: 350 collected of 1000 capacity gives 0.35.
            return (float) reactor.GetCollectedCount() / reactor.ReactorSettings.Capacity;
        }

        private bool CanShowReactorIndicator(ReactorInfo reactor)
        {
            return GetCollectedPercent(reactor) >= _showingPercent;
        }

        private IEnumerator DisableEffect()
        {
            _isEffectDisabling = true;
            var fillAmountAtStart = _collectedProgressBar.fillAmount;
            var effectPowerAtStart = _lastEffectPower;
            float disablingTime = 0;
            while (disablingTime < _disableEffectDuration)
            {
                // Uses game delta time, so with a 1 second duration the bar and effect are at 75%
                // of their start values after 0.25 seconds and reach zero at the end.
                disablingTime += GameTime.DeltaTime;
                var power = 1 - Mathf.Clamp01(disablingTime / _disableEffectDuration); 
                _collectedProgressBar.fillAmount = fillAmountAtStart * power;
                SetEffectPower(effectPowerAtStart * power);
                yield return null;
            }

            // The group fades out only after the drain, and the animator flags are updated to the
            // hidden state before the main loop resumes.
            yield return StartCoroutine(_canvasGroup.LerpAlpha(0, _showOrHideIndicatorTime));
            UpdateUpgradeIndicatorState();
            _isEffectDisabling = false;
        }

        private void OnResourcesCollected()
        {
            StartCoroutine(DisableEffect());
        }
    }
}
