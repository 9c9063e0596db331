/*
 * Drives a tab button's animator for a "new" badge and a pressed highlight. Each wanted state is
 * kept in a behavior and combined with a flag that becomes true once an animator is found. Every
 * change to either input re-applies the state. Disabling the button resets both states to false.
 * The subscriptions last until the object is destroyed.
 */
using System;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.WeaponProduction
{
    public class ProductionTabButtonView : MonoBehaviour
    {
        [SerializeField] private bool _isUnlockedByDefault;
        [SerializeField] private ItemBadge _badge;

        private Animator _animator;
        private IDisposable _subscriptions;

        private readonly UnityBehavior<bool> _animatorInitialized = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _badgeState = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _highlightState = new UnityBehavior<bool>(false);

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                Observable.CombineLatest<bool>((_, b) => b, _animatorInitialized, _badgeState)
                    .Subscribe(UpdateBadgeState),

                Observable.CombineLatest<bool>((_, b) => b, _animatorInitialized, _highlightState)
                    .Subscribe(UpdateHighlightState)
            };

            _animator = GetComponent<Animator>();
            if (_animator != null)
            {
                _animatorInitialized.OnNext(true);
            }

            if (_isUnlockedByDefault)
            {
                _animator.SetBool("isUnlocked", true);
            }
        }

        /// <summary>
        /// Subscriptions stay active while the button is disabled, so these resets reach the
        /// animator and badge immediately.
        /// </summary>
        private void OnDisable()
        {
            _badgeState.OnNext(false);
            _highlightState.OnNext(false);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdateHighlightState(bool highlight)
        {
            if (_animator == null)
            {
                return;
            }

            _animator.SetBool("isPressed", highlight);
        }

        /// <summary>
        /// A visible badge shows the "new" mark and sets the animator's ShowBadge flag. Otherwise
        /// both are hidden.
        /// </summary>
        private void UpdateBadgeState(bool visible)
        {
            if (_animator == null)
            {
                return;
            }

            if (visible)
            {
                _badge.ShowNew();
                _animator.SetBool("ShowBadge", true);
            }
            else
            {
                _badge.Hide();
                _animator.SetBool("ShowBadge", false);
            }
        }

        public void SetHighlighted(bool value)
        {
            _highlightState.OnNext(value);
        }

        public void SetBadgeNewState(bool visible)
        {
            _badgeState.OnNext(visible);
        }
    }
}
