/*
 * Drone model shared by the drone screens. It builds per-level drone settings from storage and one
 * DroneStateController per slot, with slots numbered from FIRST_SLOT_INDEX. It rechecks every
 * slot's state on drone server updates and on changes to any currency used in drone prices.
 * Queries read the user's DroneInfos by slot id. BuyDrone and SendCollect post commands on
 * CommandsStreams.Main, and the static CollectResources turns unloaded drone cargo into a chain of
 * popups. Owners must call Dispose to drop the subscriptions and the state controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;
using Responces = ServerSide.Responces;
using UserInfoComponents = ServerSide.UserInfoComponents;
using static ServerSide.AdminInfo;

namespace UI.Screens.Mine.Drones
{
    public class DroneController : IDisposable
    {
        private readonly UserInfo _userInfo;
        /// <summary>
        /// Read from storage once in the constructor; slot loops use it and ignore how many drones
        /// the user actually owns.
        /// </summary>
        public int DroneSlotsCount { get; private set; }
        public MineInfo MineInfo { get; private set; }
        public IRewardDronePoint RewardPoint { get; private set; }

        /// <summary>
        /// Slots are 1-based: with 4 slots, ids run 1 to 4.
        /// </summary>
        public const int FIRST_SLOT_INDEX = 1;

        /// <summary>
        /// Keyed by drone level; a later storage entry with the same level overwrites an earlier
        /// one.
        /// </summary>
        private readonly Dictionary<int, DroneSettings> _droneSettings = new Dictionary<int, DroneSettings>();
        /// <summary>
        /// Keyed by slot id; the constructor fills every id in the slot range, which
        /// CheckAllDronesState relies on.
        /// </summary>
        private readonly Dictionary<int, DroneStateController> _droneStateControllers = new Dictionary<int, DroneStateController>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public DroneController(Storage storage, UserInfo userInfo, MineInfo mineInfo, bool isUpgradeMode, IRewardDronePoint rewardPoint)
        {
            RewardPoint = rewardPoint;

            MineInfo = mineInfo;
            DroneSlotsCount = storage.MinesSettings.DronesSlots;
            _userInfo = userInfo;

            foreach (var drone in storage.Drones)
            {
                _droneSettings[drone.Value.Level] = new DroneSettings(drone.Value);
            }

            // Эта штука(Controller) следит за стейтом выбранного в грид дрона
            for (var i = FIRST_SLOT_INDEX; i < FIRST_SLOT_INDEX + DroneSlotsCount; i++)
            {
                // Each state controller gets GetDroneInfo and CanBuy as delegates, so it reads
                // live user data rather than a copy taken here.
                _droneStateControllers[i] = new DroneStateController(GetDroneInfo, CanBuy, mineInfo, RewardPoint, isUpgradeMode, i);
            }

            _subscriptions.Add(CommandsStreams.Main.Subscribe(EventNames.DronesServerInformations.Updated, CheckAllDronesState));

            // Collects the codes of every currency that appears in any drone price. Only those
            // balances are watched, so changes to unrelated currencies cause no rechecks.
            var usedMoneyCodes = new HashSet<string>();
            foreach (var drone in storage.Drones.Values)
            {
                var moneyStructs = drone.Price;
                foreach (var moneyStruct in moneyStructs)
                {
                    usedMoneyCodes.Add(moneyStruct.Data.MoneyType.Code.ToString());
                }
            }

            foreach (var money in userInfo.Money)
            {
                if (usedMoneyCodes.Contains(money.Code))
                {
                    _subscriptions.Add(money.Count.Subscribe(count => CheckAllDronesState()));
                }
            }
        }

        private void CheckAllDronesState()
        {
            for (var i = FIRST_SLOT_INDEX; i < FIRST_SLOT_INDEX + DroneSlotsCount; i++)
            {
                _droneStateControllers[i].CheckUpdateState();
            }
        }

        public void Dispose()
        {
            // Stops the events first, then disposes each slot's state controller.
            _subscriptions.Dispose();
            foreach (var droneStateController in _droneStateControllers.Values)
            {
                droneStateController.Dispose();
            }
        }

        public void BuyDrone(int droneSlotId)
        {
            // Success is ignored and errors are only logged; state changes reach this class
            // through the update event and the money subscriptions.
            var command = new DroneUpgradeCommand(droneSlotId)
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext(EventNames.AuthServerBehaviour.SendCommand, command);
        }

        public static void SendCollect(int targetId, int droneSlotId, UserInfoComponents.DronePointType target)
        {
            // The Unix timestamp is taken now and passed to the command as an int.
            long currentTime = Utils.GetUnixTimeStampUtc(TimeManager.Get().Now);

            GameCommandBase command;
            
            // Picks the command by point type: mine, stash or failed terror. Any other value
            // throws ArgumentOutOfRangeException.
            switch (target)
            {
                case UserInfoComponents.DronePointType.Mine:
                    command = new MinesCollectCommand(targetId, droneSlotId, (int) currentTime)
                    {
                        OnSuccess = data => { },
                        OnError = Debug.LogError
                    };
                    break;
                
                case UserInfoComponents.DronePointType.Stash:
                    command = new StashSendDroneCommand(targetId, droneSlotId, (int)currentTime)
                    {
                        OnSuccess = data => { },
                        OnError = Debug.LogError
                    };
                    break;
                
                case UserInfoComponents.DronePointType.FailedTerror:
                    command = new FailedTerrorSendDroneCommand(targetId, droneSlotId, (int)currentTime)
                    {
                        OnSuccess = data => { },
                        OnError = Debug.LogError
                    };
                    break;

                default:
                    throw new ArgumentOutOfRangeException("target", target, null);
            }

            CommandsStreams.Main.OnNext(EventNames.AuthServerBehaviour.SendCommand, command);
        }

        public bool HasntSendedDronesToPoint(IRewardDronePoint rewardPoint)
        {
            return !_userInfo.Drones.HasSendedDroneToPoint(rewardPoint);
        }

        /// <summary>
        /// An owned slot always returns false. Otherwise it compares the Bux balance with the
        /// next-drone price, which is the same for every unowned slot.
        /// </summary>
        public bool CanBuy(int droneSlotId)
        {
            if (!IsDroneBought(droneSlotId))
            {
                int buyingPrice = DroneBuyingPriceCalculator.GetBuyingPrice(_userInfo, Storage.GetStorage());
                return _userInfo.HasEnoughResource((int)MoneyCodes.Bux, buyingPrice);
            }

            return false;
        }

        public UserInfoComponents.DroneInfo GetDroneInfo(int droneSlotId)
        {
            // Returns null for a slot the user hasn't bought.
            return _userInfo.Drones.DroneInfos.FirstOrDefault(drone => drone.Id == droneSlotId);
        }

        public DroneSettings GetDroneSettings(int droneSlotId)
        {
            // Unbought slots use level 1 settings.
            var droneLevel = IsDroneBought(droneSlotId) ? GetDroneInfo(droneSlotId).Level : 1;
            if (_droneSettings.Count < droneLevel || droneLevel < 0)
            {
                Debug.LogWarning("Cant find setting for drone with level " + droneLevel);
            }
            return _droneSettings[droneLevel];
        }

        public bool IsDroneBought(int droneSlotId)
        {
            return _userInfo.Drones.DroneInfos.Any(drone => drone.Id == droneSlotId);
        }

        public UnityBehavior<DroneState> GetDroneState(int droneSlotId)
        {
            // Returns null for an id outside the slot range.
            return _droneStateControllers.ContainsKey(droneSlotId) ? _droneStateControllers[droneSlotId].State : null;
        }

        private int GetDroneIdThatWorkWithPoint(IRewardDronePoint rewardPoint)
        {
            // Any point that isn't a StashInfo is matched as a failed terror.
            var targetType = rewardPoint is StashInfo ? UserInfoComponents.DronePointType.Stash : UserInfoComponents.DronePointType.FailedTerror;
            int id = -1;
            // The loop doesn't stop at a match, so the highest matching slot id wins; -1 means no
            // drone targets this point.
            for (var i = FIRST_SLOT_INDEX; i < FIRST_SLOT_INDEX + DroneSlotsCount; i++)
            {
                var droneInfo = GetDroneInfo(i);
                if (droneInfo != null && droneInfo.Target == targetType && droneInfo.TargetPointId == rewardPoint.Id)
                {
                    id = i;
                }
            }

            return id;
        }

        /// <summary>
        /// Selection priority: the drone already working this RewardPoint, then the highest-level
        /// idle drone, then the first unbought slot, then slot 1.
        /// </summary>
        public int GetBestIdToSelection()
        {
            if (RewardPoint != null)
            {
                int droneIdThatWorkWithPoint = GetDroneIdThatWorkWithPoint(RewardPoint);
                if (droneIdThatWorkWithPoint != -1)
                {
                    return droneIdThatWorkWithPoint;
                }
            }

            int firstDroneIdNotBusyWithBestLevel = GetFirstDroneIdNotBusyWithBestLevel();
            int firstAvailableToBuyId = GetFirstAvailableToBuyId();

            if (firstDroneIdNotBusyWithBestLevel != -1)
            {
                return firstDroneIdNotBusyWithBestLevel;
            }
            if (firstAvailableToBuyId != -1)
            {
                return firstAvailableToBuyId;
            }

            return FIRST_SLOT_INDEX;
        }

        /// <summary>
        /// Skips drones in flight or waiting to unload. The strict comparison keeps the lowest slot
        /// on ties. Example: slot 1 at level 2, slot 2 at level 3 in flight, slot 3 at level 3 idle
        /// gives 3.
        /// </summary>
        public int GetFirstDroneIdNotBusyWithBestLevel()
        {
            DroneInfo droneInfoWithBestLevel = null;
            for (int i = FIRST_SLOT_INDEX; i < FIRST_SLOT_INDEX + DroneSlotsCount; i++)
            {
                var droneInfo = GetDroneInfo(i);
                if (droneInfo != null && !droneInfo.IsInFlight && !droneInfo.IsNeedUnload)
                {
                    if ((droneInfoWithBestLevel == null || droneInfoWithBestLevel.Level < droneInfo.Level))
                    {
                        droneInfoWithBestLevel = droneInfo;
                    }
                }
            }

            return droneInfoWithBestLevel != null ? droneInfoWithBestLevel.Id : -1;
        }

        private int GetFirstAvailableToBuyId()
        {
            // When every slot is owned it returns -1 without scanning.
            if (_userInfo.Drones.DroneInfos.Count < DroneSlotsCount)
            {
                for (var i = DroneController.FIRST_SLOT_INDEX; i < DroneController.FIRST_SLOT_INDEX + DroneSlotsCount; i++)
                {
                    if (!IsDroneBought(i))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// A null droneIds means every drone. The first pass sums plain cargo from drones with no
        /// reward log into one resource popup. The second pass builds one popup per drone that has
        /// a reward log. Only drones flagged IsNeedUnload are included.
        /// </summary>
        public static void CollectResources(int[] droneIds = null)
        {
            var screens = new List<UIManager.FlowScreenItem>();
            var resourceCount = new Dictionary<int, int>();
            var userInfo = UserInfo.GetUserInfo();

            var bonusSkills = new List<Responces.BonusSkillInfo>();
            var technologies = new List<Technology>();
            var resourcesPopupArgs = new GetResourcePopupArgs();

            var hasMoneyToShow = false;

            foreach (var droneInfo in userInfo.Drones.DroneInfos)
            {
                var needUnload = droneIds == null || droneIds.Contains(droneInfo.Id);
                if (!droneInfo.IsNeedUnload || !needUnload)
                {
                    continue;
                }

                // Drones carrying a reward log are left for the second pass.
                var logs = droneInfo.Rewards;
                if (logs != null)
                {
                    continue;
                }

                hasMoneyToShow = true;

                var value = droneInfo.ResourceCount;
                var code = droneInfo.ResourceCode;

                if (resourceCount.ContainsKey(code))
                {
                    resourceCount[code] += value;
                }
                else
                {
                    resourceCount[code] = value;
                }

                //Что бы в гриде на панели показывался знак вопроса
                droneInfo.ResourceCount = 0;
            }

            //собираем ресурсы для ресурсов
            var storage = Storage.GetStorage();
            var bonuses = new List<Money.MoneyStruct>();

            // These are two separate snapshots. The before map holds balances ahead of the
            // resource popup, and the after map grows with each grant, so each later popup starts
            // from the running total. Example: Bux at 100 with +50 of cargo gives the next popup a
            // starting balance of 150.
            Dictionary<int, int> moneyBeforeGetting = GetCurrentMoney();
            Dictionary<int, int> moneyAfterGetting = GetCurrentMoney();

            if (hasMoneyToShow)
            {
                foreach (var bonus in resourceCount)
                {
                    bonuses.Add(new Money.MoneyStruct(storage, bonus.Key, bonus.Value));
                    // The += needs the code to be in the user's money list; otherwise the
                    // dictionary indexer throws.
                    moneyAfterGetting[bonus.Key] += bonus.Value;
                }

                // All plain cargo is shown in one popup.
                screens.Add(new UIManager.FlowScreenItem(ScreenType.GetResourcePopup, Utils.WrapToContext(bonuses, technologies, resourcesPopupArgs, moneyBeforeGetting)));
            }
            

            //бонус
            foreach (var droneInfo in userInfo.Drones.DroneInfos)
            {
                // Each drone popup starts from the balances left after all previous popups.
                moneyBeforeGetting = new Dictionary<int, int>(moneyAfterGetting);

                bonuses = new List<Money.MoneyStruct>();
                technologies = new List<Technology>();
                resourcesPopupArgs = new GetResourcePopupArgs();

                var needUnload = droneIds == null || droneIds.Contains(droneInfo.Id);
                if (!droneInfo.IsNeedUnload || !needUnload)
                {
                    continue;
                }

                var logs = droneInfo.Rewards;
                if (logs == null)
                {
                    continue;
                }

                resourcesPopupArgs.Title = droneInfo.Target == UserInfoComponents.DronePointType.Stash
                    ? ResourcePopupTitle.Stash
                    : ResourcePopupTitle.FailedTerror;

                resourcesPopupArgs.ShowExp |= droneInfo.Target == UserInfoComponents.DronePointType.FailedTerror;

                var itemsInLogs = logs.Items;
                for (var i = 0; i < itemsInLogs.Count; i++)
                {
                    var bonus = itemsInLogs[i];
                    var lastPart = i == itemsInLogs.Count - 1;
                    
                    var hasPremium = userInfo.HasPremium();
                    // Without premium, a stash drone's last log entry is not shown as a bonus. It
                    // sets ShowStash instead, and premium users get it as a normal item.
                    if (lastPart && !hasPremium && droneInfo.Target == UserInfoComponents.DronePointType.Stash)
                    {
                        resourcesPopupArgs.ShowStash = true;
                        continue;
                    }

                    // Money, technology and skill bonuses are handled here; any other bonus type
                    // is skipped.
                    if (bonus is Responces.BonusMoneyInfo)
                    {
                        var moneyInfo = bonus as Responces.BonusMoneyInfo;
                        bonuses.Add(new Money.MoneyStruct(storage, moneyInfo.MoneyType.Code, moneyInfo.Value));
                        moneyAfterGetting[moneyInfo.MoneyType.Code] += moneyInfo.Value;
                    }
                    else if (bonus is Responces.BonusTechnologyInfo)
                    {
                        var technologyInfo = bonus as Responces.BonusTechnologyInfo;
                        technologies.Add(technologyInfo.Technology);
                    }
                    else if (bonus is Responces.BonusSkillInfo)
                    {
                        var skillInfo = bonus as Responces.BonusSkillInfo;
                        // Skills gather across all drones for the single science popup after the
                        // loop.
                        bonusSkills.Add(skillInfo);
                    }
                }

                // Clears the reward log and target point locally once its popup is built.
                droneInfo.Rewards = null;
                droneInfo.TargetPointId = 0;

                screens.Add(new UIManager.FlowScreenItem(ScreenType.GetResourcePopup, Utils.WrapToContext(bonuses, technologies, resourcesPopupArgs, moneyBeforeGetting)));
            }


            // The science popup is added only if any collected skill has code "SCIENCE", and it
            // receives every collected skill. Its callback raises the new-level screen event.
            if (bonusSkills.Any(bonus => bonus.Skill.Code == "SCIENCE"))
            {
                Action showNextLevelPopup = () =>
                {
                    CommandsStreams.Main.OnNext(EventNames.NewLevelScreenShower.EventHandleNewLevelScreen);
                };
                screens.Add(new UIManager.FlowScreenItem(ScreenType.ScienceProgressPopup, Utils.WrapToContext(bonusSkills, showNextLevelPopup)));
            }

            // Screens run in order: plain cargo, then one per drone, then science. The Updated
            // event then makes subscribers, including CheckAllDronesState, refresh.
            UIManager.FlowScreens(screens);
            CommandsStreams.Main.OnNext(EventNames.DronesServerInformations.Updated);
        }

        private static Dictionary<int, int> GetCurrentMoney()
        {
            var moneyCountDictionary = new Dictionary<int, int>();
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (var moneyCount in userInfo.Money)
            {
                // Money codes are keyed as ints; a repeated code keeps the last count.
                moneyCountDictionary[Utils.ToInt(moneyCount.Code)] = moneyCount.Count.CurrentValue;
            }

            return moneyCountDictionary;
        }
    }
}
