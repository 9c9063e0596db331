/*
 * Shows or hides part of the interface by copying the ShouldHideInterface field of each
 * Connector.lockConsumable message into a configurable bool on a serialized LegacyAnimator, with
 * the subscription living from Awake to OnDestroy.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using Network;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.BattleHUD
{
    public class InterfaceHideHelper : MonoBehaviour
    {
        /// <summary>
        /// Animator with flag
        /// </summary>
        [SerializeField] private LegacyAnimator _animator;

        /// <summary>
        /// Animator flag name
        /// </summary>
        [SerializeField] private string _hideAnimatorFlag;

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<LockConsumablesData>("Connector.lockConsumable", OnLockConsumablesData)
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnLockConsumablesData(LockConsumablesData lockConsumablesData)
        {
            // Each message overwrites the flag, so the latest one wins; both _animator and
            // _hideAnimatorFlag must be set in the inspector.
            _animator.SetBool(_hideAnimatorFlag, lockConsumablesData.ShouldHideInterface);
        }
    }
}
