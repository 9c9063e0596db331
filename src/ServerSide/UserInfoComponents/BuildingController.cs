/*
 * Tracks one building type for the player: at construction it indexes every stored building of
 * that type by level, and afterwards it follows which building the player owns. Update and
 * ForceUpdate resolve a building id through Storage into CurrentBuilding and CurrentBuildingMeta,
 * and every other query derives the current level from CurrentBuilding, with level 0 when nothing
 * is owned. Upgrade checks look at the entry for the current level plus one, and read the user
 * level, learned technologies and money from the user info. Whether the player has seen an upgrade
 * is kept in PlayerPrefs under a key built from the next level and its technology.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using Yarx;
using Yarx.Subjects;
using UnityEngine;
using JetBrains.Annotations;

namespace ServerSide.UserInfoComponents
{
    public class BuildingController<TMeta>: IBuildingController
        where TMeta: ContentEntity
    {
        protected readonly CompositeDisposable _subscriptions;
        protected readonly string _buildingKey;
        /// <summary>
        /// Holds only buildings whose type matches the constructor's type, so every value shares
        /// one BuildingTypeType.
        /// </summary>
        readonly Dictionary<int, Building> _buildingByLevel = new Dictionary<int, Building>();
        readonly Dictionary<int, TMeta> _metaByLevel = new Dictionary<int, TMeta>();

        /// <summary>
        /// Marked as used implicitly; it only creates three int-keyed dictionaries of the Building
        /// subtypes and keeps none of them.
        /// </summary>
        [UsedImplicitly]
        void MakeJitHappy()
        {
            var warehouses = new Dictionary<int, Building.Warehouse>();
            var reactors = new Dictionary<int, Building.Reactor>();
            var empties = new Dictionary<int, Building.Empty>();
        }

        public BuildingController(Storage storage, string buildingKey, Building.BuildingTypeE type)
        {
            // Starts empty, so until Update or ForceUpdate resolves an id, GetCurrentLevel returns
            // 0 and IsBought returns false.
            CurrentBuilding = new UnityBehavior<ServerData.Building>(null);
            _buildingKey = buildingKey;
            foreach (var building in storage.Buildings.Values)
            {
                if (building.BuildingTypeType != type)
                    continue;

                _buildingByLevel[building.Level] = building;
                _metaByLevel[building.Level] = (TMeta)building.Meta;
                // MaxLevel ends as the highest level seen; if no building matches the type it
                // stays 0.
                if (building.Level > MaxLevel)
                    MaxLevel = building.Level;
            }
            _subscriptions = new CompositeDisposable();
        }

        public int MaxLevel { get; private set; }
        public UnityBehavior<Building> CurrentBuilding { get; private set; }
        public TMeta CurrentBuildingMeta { get; set; }

        public virtual void Update(Dictionary<string, object> data)
        {
            // Data without this controller's key leaves the current building unchanged.
            if (!data.ContainsKey(_buildingKey))
                return;
            var buildingData = JsonUtils.JsonGetDict(_buildingKey, data);
            var currentBuildingId = JsonUtils.JsonGetInt("id", buildingData);
            UpdateLastBuilded(currentBuildingId);
        }

        public TMeta GetMetaByLevel(int level)
        {
            return _metaByLevel.GetValueAlways(level);
        }

        /// <summary>
        /// An id missing from Storage is ignored. The meta is set before OnNext, so subscribers
        /// that read CurrentBuildingMeta already see the new level's meta.
        /// </summary>
        void UpdateLastBuilded(int lastBuildedId)
        {
            var storage = Storage.GetStorage();
            if (!storage.Buildings.ContainsKey(lastBuildedId))
                return;

            var newBuilding = storage.Buildings[lastBuildedId];
            CurrentBuildingMeta = GetMetaByLevel(newBuilding.Level);
            CurrentBuilding.OnNext(newBuilding);
        }

        public virtual void Dispose()
        {
            _subscriptions.Dispose();
        }

        public Building GetBuilding(int buildingLevel)
        {
            // Levels below 0 or above MaxLevel give null instead of a dictionary lookup.
            return (buildingLevel >= 0 && buildingLevel <= MaxLevel) ? _buildingByLevel[buildingLevel] : null;
        }

        public List<Money> GetPrice(int buildingLevel)
        {
            return _buildingByLevel[buildingLevel].Price;
        }

        public int GetRequiredUserLevel(int buildingLevel)
        {
            return _buildingByLevel[buildingLevel].UserLevel;
        }

        bool IsBought()
        {
            return (CurrentBuilding.CurrentValue != null);
        }

        public int GetCurrentLevel()
        {
            return CurrentBuilding.CurrentValue != null ? CurrentBuilding.CurrentValue.Level : 0;
        }

        [CanBeNull]
        public Technology GetRequiredTechnology()
        {
            if (IsMaxLevel())
                return null;

            // With current level 2 this reads the level 3 building; if nothing is owned it reads
            // level 1.
            var nextLevel = GetCurrentLevel() + 1;
            var weaponBuilding = GetBuilding(nextLevel);
            return weaponBuilding.TechnologyId;
        }

        public void BuyNextUpgrade()
        {
            // Not owned gives level 1; owning level 3 gives level 4. The building type comes from
            // the first indexed entry, because all entries share one type.
            var level = IsBought() ? GetCurrentLevel() + 1 : 1;
            var commandData = new BuildingBuildCommand(_buildingByLevel.First().Value.BuildingTypeType, level)
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", commandData);
        }

        public virtual void ForceUpdate(int newBuildingId)
        {
            UpdateLastBuilded(newBuildingId);
        }

        public bool IsMaxLevel()
        {
            // With levels 1 to 5 indexed and level 5 owned, level 6 is missing and this returns
            // true. It also returns true when nothing is owned and no level 1 exists.
            return !_buildingByLevel.ContainsKey(GetCurrentLevel() + 1);
        }

        public bool IsUpgradeAvailable()
        {
            return !IsMaxLevel() && IsTechnologyLearnedToUpgrade() && IsUserLevelEnoughToUpgrade();
        }

        public bool ShowUpgradeNotification()
        {
            // IsCurrentLevelUpdateViewed dereferences CurrentBuilding, and the || only reaches it
            // when a building is owned.
            return !IsMaxLevel() && IsTechnologyLearnedToUpgrade() && IsUserLevelEnoughToUpgrade() && (!IsBought() || !IsCurrentLevelUpdateViewed());
        }

        public bool IsCurrentLevelUpdateViewed()
        {
            if (CurrentBuilding.CurrentValue.MetaIsCollider())
                return false;

            if (IsMaxLevel())
                return false;

            return PlayerPrefs.GetInt(GetUpgradeViewedKey(), 0) == 1;
        }

        string GetUpgradeViewedKey()
        {
            var requiredTech = GetRequiredTech();
            var requiredTechnologyId = requiredTech == null ? 0 : requiredTech.Id;
            // Owning level 2 of type Storage with next-level technology id 7 gives
            // "viewed_upgrade_Storage37". A new level or technology gives a new key, so the flag
            // starts unset again.
            return "viewed_upgrade_" + CurrentBuilding.CurrentValue.BuildingTypeType + (GetCurrentLevel() + 1) + requiredTechnologyId;
        }

        public bool IsUserLevelEnoughToUpgrade()
        {
            if (IsMaxLevel())
                return false;

            var userInfo = AuthServer.Get().UserInfo.CurrentValue;
            var requiredUserLevel = _buildingByLevel[GetCurrentLevel() + 1].UserLevel;
            return requiredUserLevel <= userInfo.Level.CurrentValue;
        }

        public bool IsTechnologyLearnedToUpgrade()
        {
            if (IsMaxLevel())
                return false;

            var tech = GetRequiredTech();
            var userInfo = UserInfo.GetUserInfo();
            // A level with no required technology counts as learned.
            return tech == null || userInfo.IsTechnologyLearned(tech.Id);
        }

        Technology GetRequiredTech()
        {
            return GetBuilding(GetCurrentLevel() + 1).TechnologyId;
        }

        public bool CanBuyNext(bool showInsufficientWindow = false)
        {
            if (!IsUpgradeAvailable())
                return false;

            var userInfo = AuthServer.Get().UserInfo.CurrentValue;
            var price = _buildingByLevel[GetCurrentLevel() + 1].Price;
            var serverMoney = UserInfo.MoneyCount.CreateFromServerMoneyCounts(price);
            // Both branches compare the next level's price with the user's money, through
            // CheckEnoughMoney or by checking that GetMissingMoney returns no entries.
            return showInsufficientWindow
                           ? userInfo.CheckEnoughMoney(serverMoney)
                           : userInfo.GetMissingMoney(serverMoney).Count == 0;
        }

        public void MarkUpgradeAsVisible()
        {
            // The key depends on the current level and the next technology, so calling this marks
            // only the pending upgrade as viewed.
            PlayerPrefs.SetInt(GetUpgradeViewedKey(), 1);
            PlayerPrefs.Save();
            CommandsStreams.Main.OnNext("UpgradeAvailabilityIndicator.EventUpgradeViewed");
        }
    }
}
