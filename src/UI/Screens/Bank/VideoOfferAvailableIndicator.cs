/*
 * Turns an availability indicator on once the video offer's cooldown has ended. It re-evaluates
 * when enabled and whenever the bank payments update command arrives. During cooldown it publishes
 * a delayed re-check to the scheduler through the main command stream. Disabling releases both the
 * subscription and any pending re-check.
 */
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerSide;
using UnityEngine;
using Yarx;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.Bank
{
    [RequireComponent(typeof(Animator))]
    public class VideoOfferAvailableIndicator : MonoBehaviour
    {
        private Animator _animator;
        private CompositeDisposable _subscriptions;
        private IScheduledAction _scheduledUpdate;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("BankPayments.BankPaymentsUpdated", UpdateIndicator)
            };

            UpdateIndicator();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _scheduledUpdate);
        }

        private void UpdateIndicator()
        {
            var nowTime = UserInfoComponents.TimeManager.Get().Now;
            var cooldown = UserInfo.GetUserInfo().Bank.GetVideoOfferCooldownEnd();
            var isCooldown = nowTime < cooldown;
            // The animator's isOn flag is the inverse of the cooldown state.
            _animator.SetBool("isOn", !isCooldown);

            // The previous scheduled action is dropped first, so at most one re-check is pending
            // when several updates arrive close together.
            Utils.DisposeAndSetNull(ref _scheduledUpdate);
            if (isCooldown)
            {
                _scheduledUpdate =
                    ScheduledActionFactory.CreateDelayedAction(UpdateIndicator, (cooldown - nowTime).Seconds);
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _scheduledUpdate);
            }
        }
    }
}
