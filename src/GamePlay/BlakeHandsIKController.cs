/*
 * Steers this Animator's left-hand IK goal and left-elbow hint toward active child transforms
 * found by tag. Weapon enable and destroy commands on the main stream, and enabling this
 * component, raise a flag so the next OnAnimatorIK searches for targets again before applying
 * them. SetActive switches IK off while keeping the cached targets.
 */
using UnityEngine;
using System.Linq;
using Assets.Scripts.Common;
using Common.Scheduler;
using Yarx;

namespace GamePlay
{
    [RequireComponent(typeof(Animator))]
    public class BlakeHandsIKController : MonoBehaviour
    {
        private bool _isActive = true;
        
        private const string LEFT_HAND_TAG = "WeaponLeftHand";
        private const string LEFT_ELBOW_TAG = "WeaponLeftElbow";
        
        private Transform _leftHandTarget;
        private Transform _leftElbowHandTarget;

	    private CompositeDisposable _subscription;
		private Animator _animator;

        private bool _needUpdateTargets;
        private bool _wasIKReseted;
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();

            _subscription = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Weapon>("Weapon.eventEnabled", OnWeaponEnabled),
                CommandsStreams.Main.Subscribe("Weapon.eventDestroyed", OnWeaponDestroyed)
            };
        }

	    private void OnWeaponDestroyed()
	    {
            // Unlike the enable case, the rescan flag is raised one frame later through the
            // scheduler command.
            IScheduledAction action = ScheduledActionFactory.CreateNextFrameAction(() =>
            {
                _needUpdateTargets = true;
            });

            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
        }


        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        private void OnWeaponEnabled(Weapon weapon)
        {
            _needUpdateTargets = true;
        }

        private void OnEnable()
        {
            _needUpdateTargets = true;
        }

        public void SetActive(bool state)
        {
            _isActive = state;
        }

        void OnAnimatorIK(int layerIndex)
        {
            if (_needUpdateTargets)
            {
                FindTarget(ref _leftHandTarget, LEFT_HAND_TAG);
                FindTarget(ref _leftElbowHandTarget, LEFT_ELBOW_TAG);
                _needUpdateTargets = false;
            }

            // Only the hand target decides whether IK runs; the elbow hint is applied when its own
            // target is also active.
            var hasTarget = _leftHandTarget != null && _leftHandTarget.gameObject.activeInHierarchy;
            if (hasTarget && _isActive)
            {
                _wasIKReseted = false;
                SetIKTarget(_leftHandTarget, _leftElbowHandTarget);
            }
            else if (!_wasIKReseted)
            {
                _wasIKReseted = true;
                DisableIK();
            }
        }

        private void SetIKTarget(Transform leftHandTarget, Transform leftElbowTarget)
        {
            SetupIKGoal(leftHandTarget, AvatarIKGoal.LeftHand);

            if (leftElbowTarget != null && leftElbowTarget.gameObject.activeInHierarchy)
            {
                _animator.SetIKHintPosition(AvatarIKHint.LeftElbow, leftElbowTarget.position);
                _animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 1);
            }
        }

        private void DisableIK()
        {
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);

            _animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 0);
        }

        private void FindTarget(ref Transform target, string targetTag)
        {
            // A cached target still active in the hierarchy is kept; otherwise the first active
            // tagged child is taken, or null if none, which OnAnimatorIK treats as no target.
            if (target == null || !target.gameObject.activeInHierarchy)
            {
                target = Utils.FindChildrenByTag(transform, targetTag, true).FirstOrDefault(targetTransform => targetTransform.gameObject.activeInHierarchy);
            }
            
        }

        private void SetupIKGoal(Transform target, AvatarIKGoal goal)
        {
            // Full position and rotation weights pin the hand to the target's world position and
            // rotation.
            _animator.SetIKPositionWeight(goal, 1);
            _animator.SetIKRotationWeight(goal, 1);

            _animator.SetIKPosition(goal, target.position);
            _animator.SetIKRotation(goal, target.rotation);
        }
    }
}
