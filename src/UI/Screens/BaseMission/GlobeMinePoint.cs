/*
 * Draws one mine's marker on the globe, using an animator for the built, captured and activation
 * states and a round bar shader for mined and reserved fill. Initialize reads the user's capacity
 * for the mine's currency, then subscribes to globe commands and the mine's reactive values. When
 * the object is inactive, it defers that subscription to OnEnable. Changes flow into
 * UpdateAnimatorAndView or UpdateView. A true ShowActivation runs a one-shot activation sequence,
 * which clears the flag and shows the crosshair again three seconds later.
 */
using System.Collections;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerSide;
using UI;
using UI.Screens;
using UnityEngine;
using Yarx;
using MineInfo = ServerSide.UserInfoComponents.MineInfo;

namespace UI.Screens.BaseMission
{
    public class GlobeMinePoint : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private MeshRenderer _roundBar;

        /// <summary>
        /// Holds every subscription. It is replaced on each subscribe and disposed only in
        /// OnDestroy, so a disabled marker keeps listening.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        private MineInfo _mineInfo;
        private UserInfo _userInfo;
        private int _mineCapacity;
        /// <summary>
        /// Set by Initialize when the object is inactive, and consumed once by OnEnable.
        /// </summary>
        private bool _needSubscribeOnEnable;

        /// <summary>
        /// If the object is inactive, subscribing is postponed to OnEnable. Capacity is read before
        /// that branch, as the view update done inside it divides by it.
        /// </summary>
        public void Initialize(MineInfo mineInfo)
        {
            _userInfo = AuthServer.Get().UserInfo.CurrentValue;
            _mineInfo = mineInfo;
            _mineCapacity = _userInfo.UserDepthSkills.GetMineCapacity(_mineInfo.MoneyCode);
            if (gameObject.activeInHierarchy)
            {
                SubscribeAndUpdateView();
            }
            else
            {
                _needSubscribeOnEnable = true;
            }
        }

        /// <summary>
        /// Runs on each ShowActivation change, including the false that ActivateMine pushes, so the
        /// check lets only a true value start the sequence.
        /// </summary>
        private void ShowActivationEffect()
        {
            if (_mineInfo != null && _mineInfo.Visual.ShowActivation.CurrentValue)
            {
                StartCoroutine(ActivateMine());
            }
        }

        private IEnumerator ActivateMine()
        {
            //activate server has priority over subscription, so we must wait one frame until we change animator state
            yield return null;

            // Clearing captured matches UpdateAnimatorAndView, which never shows captured while
            // ShowActivation is true. Resetting the flag below stops the sequence from replaying.
            SetCapturedState(false);
            _animator.SetTrigger("ActivateMine");
            _mineInfo.Visual.ShowActivation.OnNext(false);
            // Three seconds later the scheduler runs ShowPointCrosshair, which undoes the
            // HidePointCrosshair value set when the globe was opened for this mine.
            IScheduledAction delayedAction = ScheduledActionFactory.CreateDelayedAction(ShowPointCrosshair, 3.0f);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", delayedAction);
        }

        private void ShowPointCrosshair()
        {
            _mineInfo.Visual.HidePointCrosshair.OnNext(false);
            CommandsStreams.Main.OnNext("GlobeUIController.refreshState");
        }

        private void SubscribeAndUpdateView()
        {
            // Disposing the old set first means a second Initialize does not stack duplicate
            // handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("MinesServerInformations.Updated", UpdateAnimatorAndView),
                CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", UpdateAnimatorAndView),
                _mineInfo.MinedCount.Subscribe(mined => UpdateView()),
                _mineInfo.Reserved.Subscribe(reserved => UpdateView()),
                _mineInfo.AttackInformation.IsAttacked.Subscribe(isAttacked => UpdateAnimatorAndView()),
                _mineInfo.Visual.ShowActivation.Subscribe(isActivated => ShowActivationEffect())
            };
            // Brings the animator and bar up to the current values at once, rather than waiting
            // for the first change.
            UpdateAnimatorAndView();
        }
        
        private void SetCapturedState(bool isAttacked)
        {
            _animator.SetBool("MineCaptured", isAttacked);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEnable()
        {
            if (_needSubscribeOnEnable)
            {
                SubscribeAndUpdateView();
                _needSubscribeOnEnable = false;
            }
        }

        private void UpdateView()
        {
            if (_mineInfo != null && _mineInfo.IsMineBuilded.CurrentValue)
            {
                var minedCount = _mineInfo.MinedCount.CurrentValue;
                var reservedCount = _mineInfo.Reserved.CurrentValue;
                // Fractions of capacity: with 30 mined, 10 reserved and a capacity of 80, the bar
                // gets 0.5 total and 0.125 reserved. Nothing is drawn until the mine is built.
                float totalFullness = (float)(minedCount + reservedCount) / _mineCapacity;
                float reservedFullness = (float)reservedCount / _mineCapacity;
                _roundBar.material.SetFloat("_BarFullness", totalFullness);
                _roundBar.material.SetFloat("_BarReserved", reservedFullness);
            }
        }

        private void UpdateAnimatorAndView()
        {
            _animator.SetBool("MineBuilt", _mineInfo != null && _mineInfo.IsMineBuilded.CurrentValue);
            // Captured shows only while the mine is attacked and no activation is pending, so it
            // cannot cover the activation sequence.
            SetCapturedState(_mineInfo != null && _mineInfo.AttackInformation.IsAttacked.CurrentValue && !_mineInfo.Visual.ShowActivation.CurrentValue);
            UpdateView();
        }
    }
}
