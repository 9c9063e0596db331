/*
 * Builds the screen for a stash or failed-terror reward point. InitWithContext finds the point by
 * the globe point id in the context and lists its rewards from a pool of item views. It then
 * passes one shared DroneController to every drone sub-component and subscribes to drone server
 * updates, which toggle the countdown label. Update reads _rewardPoint every frame, so
 * InitWithContext must have set it first. OnDisable drops the subscription, the controller and the
 * sub-components, and clears the point for the next InitWithContext.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.Mine.Drones;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Responces = ServerSide.Responces;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.Mine
{
    [UiScreen(Type = ScreenType.StashScreen)]
    [UiScreen(Type = ScreenType.FailedTerrorScreen)]
    public class DroneRewardPointScreen : MonoBehaviour, IInitWithContext
    {
        [UsedImplicitly, SerializeField] private DroneSelection _droneSelection;
        [SerializeField] private Text _remainTime;
        [SerializeField] private DroneRewardItem _bonusView;
        [SerializeField] private RectTransform _content;
        [SerializeField] private DroneScreenAnimatorController _droneScreenAnimator;
        [SerializeField] private DroneDeliveryInformation _droneDeliveryInformation;
        [SerializeField] private BuyDroneComponent _buyDrone;

        private MonoBehaviourPool<DroneRewardItem> _bonusViewPool;
        private CompositeDisposable _subscriptions;
        private DroneController _droneController;
        private IRewardDronePoint _rewardPoint;
        private readonly SendCollectRewardPoint _sendDrone = new SendCollectRewardPoint();

        private void Awake()
        {
            // The pool is built once per component lifetime; ShowReward returns every view to it
            // before refilling, so reopening the screen reuses views instead of creating new ones.
            _bonusViewPool = new MonoBehaviourPool<DroneRewardItem>(_bonusView, _content, 4);
        }

        private void OnDronesUpdated()
        {
            // The countdown is shown only while no drone has been sent to this point. It also
            // shows when the controller or point is null, as happens before init or after disable.
            var noOneRun = _droneController == null || _rewardPoint == null || _droneController.HasntSendedDronesToPoint(_rewardPoint);

            _remainTime.gameObject.SetActive(noOneRun);
        }

        private void OnDisable()
        {
            // Subscriptions go first so a drone update can't reach OnDronesUpdated after the
            // controller below is disposed.
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _droneController);
            _sendDrone.SafeDispose();
            _buyDrone.SafeDispose();
            _droneDeliveryInformation.SafeDispose();
            _droneScreenAnimator.SafeDispose();

            _rewardPoint = null;
        }

        public static IRewardDronePoint GetRewardPoint(UserInfo userInfo, int pointId)
        {
            // Stashes are searched before failed terrors, so a stash wins if both lists hold the
            // same globe point id.
            var stash = userInfo.Stashes.Points.Find(stash1 => stash1.GlobePointId == pointId);
            if (stash != null) return stash;

            var failedTerrorInfo = userInfo.FailedTerrors.Points.Find(stash1 => stash1.GlobePointId == pointId);
            return failedTerrorInfo;
        }

        public void InitWithContext(object context)
        {
            var globePoint = Utils.GetFromContext<GlobePoints>(context);

            var userInfo = UserInfo.GetUserInfo();
            _rewardPoint = GetRewardPoint(userInfo, globePoint.Id);

            // The label is filled at once so the first frame already shows the right time; Update
            // keeps it current afterwards.
            _remainTime.text = Utils.ToHoursMinutesTimerString(_rewardPoint.TimeEnd.Subtract(UserInfoComponents.TimeManager.Get().Now));

            ShowReward();

            var storage = Storage.GetStorage();
            // No mine info and no upgrade mode: this controller serves only the reward point, and
            // every component below gets this same instance.
            _droneController = new DroneController(storage, userInfo, null, false, _rewardPoint);

            _droneScreenAnimator.Initialize(_droneController, userInfo, globePoint, storage, false);
            _sendDrone.Initialize(_droneController, _rewardPoint);
            _buyDrone.Initialize(_droneController, userInfo, globePoint, storage, false);
            _droneDeliveryInformation.Initialize(_droneController, userInfo, globePoint, storage, false);
            _droneSelection.Initialize(_droneController);

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EventNames.DronesServerInformations.Updated, OnDronesUpdated)
            };

            // Sets the label's visibility once, because the subscription fires only on later
            // updates.
            OnDronesUpdated();
        }

        private void ShowReward()
        {
            // Clears views left from an earlier InitWithContext before the list is rebuilt.
            _bonusViewPool.ReleaseAll();

            for (var i = 0; i < _rewardPoint.Rewards.Items.Count; i++)
            {
                var bonusLogItem = _rewardPoint.Rewards.Items[i];
                if (LastReward(_rewardPoint.Type, bonusLogItem))
                {
                    continue;
                }

                // For stash points the final reward entry never gets its own view. The trailing
                // state item below stands in for it.
                var lastPart = i == _rewardPoint.Rewards.Items.Count - 1;
                var stash = _rewardPoint.Type == UserInfoComponents.DronePointType.Stash;

                if (lastPart && stash)
                {
                    continue;
                }

                var bonus = _bonusViewPool.Take();
                // Sibling index i keeps views in source order even when entries are skipped.
                // Example: a stash with 3 items shows items 0 and 1, skips item 2, and puts the
                // state item at index 3.
                bonus.transform.SetSiblingIndex(i);
                bonus.Initialize(bonusLogItem);
            }

            // The trailing state item is Exp for failed terrors and Stash for every other point
            // type.
            var stateItem = (DroneRewardItem.State)(_rewardPoint.Type == UserInfoComponents.DronePointType.FailedTerror
                ? DroneRewardItem.State.Exp
                : DroneRewardItem.State.Stash);

            var stateReward = _bonusViewPool.Take();
            // Index Count places the state item after every reward view.
            stateReward.transform.SetSiblingIndex(_rewardPoint.Rewards.Items.Count);
            stateReward.Initialize(stateItem);
        }

        /// <summary>
        /// True only for a failed-terror point whose item is a skill bonus with code "EXPERIENCE".
        /// That entry is then covered by the Exp state item.
        /// </summary>
        private bool LastReward(UserInfoComponents.DronePointType rewardPointType, Responces.BonusLogItem bonusLogItem)
        {
            if (rewardPointType == UserInfoComponents.DronePointType.FailedTerror)
            {
                var logSkillInfo = bonusLogItem as Responces.BonusSkillInfo;
                return logSkillInfo != null && logSkillInfo.Skill.Code == "EXPERIENCE";
            }

            return false;
        }

        private void Update()
        {
            _remainTime.text = Utils.ToHoursMinutesTimerString(_rewardPoint.TimeEnd.Subtract(UserInfoComponents.TimeManager.Get().Now));
        }
    }
}
