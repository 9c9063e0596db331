/*
 * Tracks whether the workshop feature needs a notification: new production, an available weapon
 * bonus, or an unviewed armor. SubscribeForRelatedItems fetches user info and subscribes to armor,
 * production, workshop command and currency changes. It then computes the flags through Refresh.
 * Most handlers run Refresh and publish "FeaturesNotificationsController.EventStateUpdate". The
 * bonus-applied handler only recomputes the bonus flag and publishes nothing. The bonus flag
 * counts toward IsActive but never selects a camera priority.
 */
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.WeaponProduction.ProductionHud;
using UI.Screens.WeaponUpgrade;
using Yarx;
using Yarx.Subjects;

namespace UI.Notifications
{
    public class WorkshopNotificationDependency : INotificationDependency, System.IDisposable
    {
        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        // Result Parameters
        private bool _hasNewProduction;
        private bool _hasWeaponBonus;
        private bool _hasUnviewedArmor;

        public bool IsActive() => _hasNewProduction || _hasWeaponBonus || _hasUnviewedArmor;

        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            // Production outranks armor. New production plus unviewed armor gives
            // WorkshopNewItemInProduction, while a bonus alone keeps the dependency active with
            // priority None.
            if (_hasNewProduction)
            {
                return FeaturesNotificationsController.PriorityEntry.WorkshopNewItemInProduction;
            }

            return _hasUnviewedArmor
                ? FeaturesNotificationsController.PriorityEntry.WorkshopNewArmor
                : FeaturesNotificationsController.PriorityEntry.None;
        }

        public void Refresh()
        {
            var hudState = _userInfo.GetProductionState();
            // Two production states count as new production: a new production, or an armor or
            // weapon not yet received.
            _hasNewProduction = hudState == ProductionHudState.HasNewProduction ||
                                hudState == ProductionHudState.HasUnreceivedArmorOrWeapon;
            _hasWeaponBonus = HasAvailableWeaponBonus();
            _hasUnviewedArmor = HasUnviewedArmor();
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SubscribeForRelatedItems()
        {
            _userInfo = UserInfo.GetUserInfo();
            // The collection initializer adds each subscription to the composite; _userInfo must
            // already be set because every source comes from it.
            _subscriptions = new CompositeDisposable
            {
                _userInfo.ArmorId.Subscribe(OnArmorChange),
                _userInfo.Armors.Subscribe(OnArmorListChange),
                _userInfo.ProductionInfo.CompleteProducedItems.Subscribe(OnItemProduced),
                _userInfo.ProductionInfo.ProducedItems.Subscribe(OnItemProduced),
                CommandsStreams.Main.Subscribe("UpgradeStatRow.UpdateStat", OnEventUpdateStat),
                CommandsStreams.Main.Subscribe("WeaponBonusItem.bonusApplied", OnBonusApplied),
                CommandsStreams.Main.Subscribe("WeaponProductionScreen.EventScreenClosed",
                    OnWorkshopProductionScreenClosed),
                CommandsStreams.Main.Subscribe<ServerData.Item>("Item.EventItemViewed", OnItemVisited)
            };

            foreach (var money in _userInfo.Money)
            {
                _subscriptions.Add(money.Count.Subscribe(OnMoneyCountChange));
            }

            Refresh();
        }

        [UsedImplicitly]
        private void OnBonusApplied()
        {
            _hasWeaponBonus = HasAvailableWeaponBonus();
        }

        private bool HasAvailableWeaponBonus()
        {
            // True when at least one weapon has an available bonus; an empty result gives false.
            return WeaponUtils.GetSortedWeaponsWithAvailableBonus().Count > 0;
        }

        private bool HasUnviewedArmor()
        {
            // True when any owned armor reports not viewed; an empty armor list gives false.
            return _userInfo.Armors.Any(info => !info.Item.IsViewed());
        }

        private void OnWorkshopProductionScreenClosed()
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnEventUpdateStat()
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnArmorListChange(ReactiveListCommand command, ArmorInfo[] armors)
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnArmorChange([UsedImplicitly] int id)
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnMoneyCountChange([UsedImplicitly] int value)
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnItemProduced(ReactiveListCommand reactiveListCommand,
            ProductionInfo.ProducedItem[] producedItems)
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnItemVisited(ServerData.Item item)
        {
            // Only armor views can change the flags, so views of other items are ignored without
            // publishing.
            if (!item.IsArmor())
            {
                return;
            }

            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }
    }
}
