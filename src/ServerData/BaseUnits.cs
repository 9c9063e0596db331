/*
 * Describes one base unit from configuration data and combines it with the player's live state
 * from UserInfo to answer progress questions. The constructor copies plain fields, builds icon and
 * prefab paths and a list of ModifierInfo level ranges, each holding min/max stats and
 * per-resource cost formulas. The state methods read the unit's level from UserInfo, find the
 * range containing it with GetLevelModifierInfo, derive costs from that range and compare them
 * with the player's resources. The raw unitId, botId, type and upgradeResource ids are kept as
 * numbers and resolved against Storage tables on each property read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using Yarx.Subjects;

namespace ServerData
{
    public class BaseUnits:ContentEntity
    {
        public enum CreationState
        {
            NotCreated, Created
        }
        
        /// <summary>
        /// The parameterless GetUpgradeState yields the first four values; CanAutoUpgrade comes
        /// only from the squad overload.
        /// </summary>
        public enum 
            UpgradeState
        {
            ReadyToUpgrade, NotEnoughResources, NotEnoughBlueprints, MaxUpgraded, CanAutoUpgrade
        }

        public enum Stats
        {
            Health, Dps
        }
        
        public Storage Storage;

        public readonly int Id; //: "id": 0,
        public readonly string Title; //: "title"
        public readonly int Order; //: "order": 1,
        public readonly int SquadUnitCnt;
        private int _UnitId; //: "unitId": 1,
        private int _BotId; //: "botId": 28,
        private int _Type;//: "type": 1,
        public readonly Icons1 Icons;
        public readonly Paths PrefabPath;
        private int _UpgradeResource; //:  "upgradeResource": 5 // check dfs/MoneyTypes.json to map it with id

        public List<ModifierInfo> Levels;

        public BaseUnits(Storage storage, Dictionary<string, object> data)

        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);

            values.Get(out Id, "id");
            Title = values.GetString("title").Replace("\\n", "\n");
            values.Get(out Order, "order");
            values.Get(out SquadUnitCnt, "squadUnitCnt");
            values.Get(out _UnitId, "unitId");
            values.Get(out _BotId, "botId");
            values.Get(out _Type, "type");
            // icons and prefabPath are nested objects fetched with GetHash and parsed by the
            // nested Icons1 and Paths classes.
            Icons = new Icons1(storage, GetHash(data, "icons"));
            PrefabPath = new Paths(storage, GetHash(data, "prefabPath"));

            values.Get(out _UpgradeResource, "upgradeResource");

            //---------------------------------------------
            Levels = InitArrayLevels(storage, data.GetList("levels"));
        }

        /// <summary>
        /// Interpolates a stat across the level range containing level: where level sits between
        /// the range's Min and Max becomes the Lerp factor between the stat's Min and Max. Example
        /// with Levels 0–19 and Hp 100–200: level 0 gives 100 and level 19 gives 200. Ranges are
        /// read from the unit passed in, not from this instance.
        /// </summary>
        public float GetModifier(BaseUnits unit, int level, Stats stat)
        {
            var	levelModifierInfo = unit.GetLevelModifierInfo(level);

            var levelRange = levelModifierInfo.Levels.Data.Max - levelModifierInfo.Levels.Data.Min;
            // A range that covers a single level has width 0; the ratio is set to 0 so the stat's
            // Min is used instead of dividing by zero.
            var levelRatio = levelRange == 0 ? 0 : (level - levelModifierInfo.Levels.Data.Min) / levelRange;
            
            MinMax statsStruct;
            switch (stat)
            {
                case Stats.Health:
                    statsStruct = levelModifierInfo.Hp;
                    break;
                case Stats.Dps:
                    statsStruct = levelModifierInfo.Dps;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("stat", stat, null);
            }
			
            // Mathf.Lerp clamps its factor to 0..1, so the result stays between the stat's Min and
            // Max.
            return Mathf.Lerp(statsStruct.Data.Min, statsStruct.Data.Max, levelRatio);
        }
        
        public CreationState GetCreationState()
        {
            // Level 0 in UserInfo means the player has not built this unit yet.
            if (GetLevel().CurrentValue > 0)
            {
                return CreationState.Created;
            }
            else
            {
                return CreationState.NotCreated;
            }
        }

        public UpgradeState GetUpgradeState()
        {
            // Order matters: a maxed unit reports MaxUpgraded even when resources are short, and
            // blueprints are only checked once the full cost is unaffordable, so a unit lacking
            // both reports NotEnoughBlueprints.
            if (IsMaxUpgraded())
            {
                return UpgradeState.MaxUpgraded;
            }
            else if (!HasEnoughResources())
            {
                if (!HasEnoughBlueprints())
                {
                    return UpgradeState.NotEnoughBlueprints;
                }
                else
                {
                    return UpgradeState.NotEnoughResources;
                }
            }
            else
            {
                return UpgradeState.ReadyToUpgrade;
            }
        }

        /// <summary>
        /// A squad counts as created once the player has it at a positive level.
        /// </summary>
        public CreationState GetCreationState(int squadId)
        {
            var squad = GetSquad(squadId);
            return squad != null && squad.Level.CurrentValue > 0 ? CreationState.Created : CreationState.NotCreated;
        }

        /// <summary>
        /// A squad below its unit's level can be brought up to it; otherwise the unit's own state
        /// applies.
        /// </summary>
        public UpgradeState GetUpgradeState(int squadId)
        {
            var squad = GetSquad(squadId);
            // A missing squad, or one already at or above the unit's level, falls back to the
            // unit's own upgrade state.
            if (squad != null && squad.Level.CurrentValue < GetLevel().CurrentValue)
            {
                return UpgradeState.CanAutoUpgrade;
            }

            return GetUpgradeState();
        }

        /// <summary>
        /// Checks the blueprints the squad's next level costs; a squad the player lacks starts from
        /// level 0.
        /// </summary>
        public bool HasEnoughBlueprints(int squadId)
        {
            var squad = GetSquad(squadId);
            var level = squad != null ? squad.Level.CurrentValue : 0;
            // The resource code is turned into a string so it can be compared with each
            // MoneyCount's Code.
            var blueprintCode = UpgradeResource.Code.ToString();
            // Costs are taken for the squad's level. When no range covers that level the list is
            // empty, no blueprint cost is found and the method returns true.
            var currentCost = GetUpgradeCost(level).Find(cost => cost.Code == blueprintCode);
            return currentCost == null || UserInfo.GetUserInfo().HasEnoughResource(UpgradeResource.Code, currentCost.Count.CurrentValue);
        }

        public SquadInfo GetSquad(int squadId)
        {
            // BaseSquads is indexed by this unit's Id together with the squad id.
            return UserInfo.GetUserInfo().BaseSquads[Id, squadId];
        }

        public UnityBehavior<int> GetLevel()
        {
            var userInfo = UserInfo.GetUserInfo();
            // Level lives in UserInfo under this unit's Id, not in the configuration data; callers
            // read its CurrentValue.
            return userInfo.BaseUnits[Id].Level;
        }

        public bool IsMaxUpgraded()
        {
            var userInfo = UserInfo.GetUserInfo();
            var level = GetLevel().CurrentValue;
            // The unit can never go above the player's own level, so reaching it already counts as
            // maxed.
            if (level >= userInfo.Level.CurrentValue)
            {
                return true;
            }

            // Otherwise the cap is the largest Max across all level ranges, cast to int. Example:
            // ranges 0–19 and 20–39 give 39, so only level 39 counts here. With no ranges the cap
            // stays 0.
            var maxLevelFromSettings = 0;

            foreach (var levelSettings in Levels)
            {
                var data = levelSettings.Levels.Data;
                if (maxLevelFromSettings < data.Max)
                {
                    maxLevelFromSettings = (int)data.Max;
                }
            }

            return maxLevelFromSettings == level;
        }
        
        public List<UserInfo.MoneyCount> GetUpgradeCost()
        {
            var Cost = new List<UserInfo.MoneyCount>();

            var currentLevel = GetLevel().CurrentValue;
            var modifier = GetCurrentModifierInfo();
            // Costs grow linearly inside a range: Start + Step × (level − range Min). Example:
            // Start 30, Step 12, a range starting at 0 and level 3 give 30 + 36 = 66.
            var currentLevelIndex = (int) (currentLevel - modifier.Levels.Data.Min);
            foreach (var item in modifier.Cost)
            {
                var value = item.Start + item.Step * currentLevelIndex;
                Cost.Add(new UserInfo.MoneyCount(item.MoneyType.Code,value));
            }

            return Cost;
        }

        /// <summary>
        /// The same costs as GetUpgradeCost, for the given level.
        /// </summary>
        private List<UserInfo.MoneyCount> GetUpgradeCost(int level)
        {
            var cost = new List<UserInfo.MoneyCount>();
            var modifier = GetLevelModifierInfo(level);
            // A level outside every range yields an empty cost list.
            if (modifier == null)
            {
                return cost;
            }

            var levelIndex = (int) (level - modifier.Levels.Data.Min);
            foreach (var item in modifier.Cost)
            {
                cost.Add(new UserInfo.MoneyCount(item.MoneyType.Code, item.Start + item.Step * levelIndex));
            }

            return cost;
        }

        public bool HasEnoughBlueprints()
        {
            var userInfo = UserInfo.GetUserInfo();
            // Uses the cost list for the unit's current level and picks the blueprint entry by the
            // upgrade resource's code.
            var costs = GetUpgradeCost();
            var blueprintCode = UpgradeResource.Code.ToString();
            var currentCost = costs.Find(cost => cost.Code == blueprintCode);
            return userInfo.HasEnoughResource(UpgradeResource.Code, currentCost.Count.CurrentValue);
        }

        public bool HasEnoughResources()
        {
            var costs = GetUpgradeCost();
            var userInfo = UserInfo.GetUserInfo();
            // Every entry of the current cost list is checked at once by
            // UserInfo.HasEnoughResources.
            return userInfo.HasEnoughResources(costs);
        }

        public ModifierInfo GetCurrentModifierInfo()
        {
            var level = GetLevel().CurrentValue;

            return GetLevelModifierInfo(level);
        }

        public ModifierInfo GetLevelModifierInfo(int unitLevel)
        {
            // Ranges are tested in list order with both ends inclusive; the first match wins if
            // ranges overlap, and null is returned when none contains the level.
            foreach (var info in Levels)
            {
                var	data = info.Levels.Data;

                if (data.Min <= unitLevel && 
                    data.Max >= unitLevel
                    )
                {
                    return info;
                }
            }

            return null;
        }
        
        
        /// <summary>
        /// UnitId, BotId and Type resolve their raw ids through GetFrom on the matching Storage
        /// table on every read; the string passes the member's name.
        /// </summary>
        public Units UnitId
        {
            get { return GetFrom(Storage.Units, _UnitId, "UnitId"); }
        }

        public Bot BotId
        {
            get { return GetFrom(Storage.Bots, _BotId, "BotId"); }
        }

        public BaseUnitTypes Type
        {
            get { return GetFrom(Storage.BaseUnitTypes, _Type, "Type"); }
        }

        public MoneyType UpgradeResource
        {
            get
            {
                // Matched by MoneyType Code, not by dictionary key, scanning Storage.MoneyTypes on
                // every read; null when no code matches.
                foreach (var moneyType in Storage.MoneyTypes)
                {
                    if (moneyType.Value.Code == _UpgradeResource)
                    {
                        return moneyType.Value;
                    }
                }

                return null;
            }
        }
        
        //-----------------------------------------------------------------------------------------------------------------
        private List<ModifierInfo> InitArrayLevels(Storage storage, List<object> data)
        {
            List<ModifierInfo> result = new List<ModifierInfo>();
            // Each entry is cast with as, so a non-object entry reaches the ModifierInfo
            // constructor as null.
            foreach (var obj in data)
            {
                result.Add(new ModifierInfo(storage, obj as Dictionary<string, object>));
            }

            return result;
        }

        /// <summary>
        /// Holds the two icon path strings from the icons object.
        /// </summary>
        public class Icons1 : ContentEntity
        {
            public Storage Storage;

            public readonly string Barrack;  //: "/images/baseUnit/Barrack/0_prf_, //: All 3 now not in use"
            public readonly string Squad;    //: "/images/baseUnit/Squad/0_prf_" //://All 3 now not in use"

            public Icons1(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);

                Barrack = values.GetString("barrack").Replace("\\n", "\n");
                Squad = values.GetString("squad").Replace("\\n", "\n");
            }
        }

        public class Paths : ContentEntity
        {
            public Storage Storage;

            public readonly string Unit; //: "unit"
            public readonly string Weapon; //: "/images/weapon/48_prf2",
            public readonly string TableUnit;

            /// <summary>
            /// Both lists come from JSON arrays, each entry converted with JsonUtils.CastToString.
            /// </summary>
            public List<string> Plats;
            public List<string> Placeholders;

            public Paths(Storage storage, Dictionary<string, object> data)

            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);

                Unit = values.GetString("unit").Replace("\\n", "\n");
                Weapon = values.GetString("weapon").Replace("\\n", "\n");
                TableUnit = values.GetString("tableUnit").Replace("\\n", "\n");

                //---------------------------------------------
                Plats = InitArrayPlats(storage, data.GetList("plats"));
                Placeholders = InitArrayPlaceholders(storage, data.GetList("placeholders"));
            }

            private List<string> InitArrayPlats(Storage storage, List<object> data)
            {
                List<string> result = new List<string>();
                foreach (var obj in data)
                {
                    result.Add(JsonUtils.CastToString(obj));
                }

                return result;
            }

            private List<string> InitArrayPlaceholders(Storage storage, List<object> data)
            {
                List<string> result = new List<string>();
                foreach (var obj in data)
                {
                    result.Add(JsonUtils.CastToString(obj));
                }

                return result;
            }
        }

        /// <summary>
        /// One level range of the unit: the inclusive Levels span, stat spans of which Hp and Dps
        /// feed GetModifier, and the cost formulas used by GetUpgradeCost.
        /// </summary>
        public class ModifierInfo : ContentEntity
        {
            public Storage Storage;

            public readonly MinMax Levels; //: { "Min": 0, "Max": 19 },
            public readonly MinMax Hp; //: { "Min": 100, "Max": 200 },
            public readonly MinMax Damage; //: { "Min": 10, "Max": 20 },
            public readonly MinMax Dps; //: { "Min": 10, "Max": 20 },

            public List<CostStruct> Cost;

            public ModifierInfo(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);

                Levels = new MinMax(Storage, GetHash(data,"levels"));
                
                Hp = new MinMax(Storage, GetHash(data,"hp"));
                Damage = new MinMax(Storage, GetHash(data,"damage"));
                Dps = new MinMax(Storage, GetHash(data,"dps"));

                Cost = InitArrayCost(storage, data.GetList("cost"));
            }

            private List<CostStruct> InitArrayCost(Storage storage, List<object> data)
            {
                List<CostStruct> result = new List<CostStruct>();
                foreach (var obj in data)
                {
                    result.Add(new CostStruct(storage, obj as Dictionary<string, object>));
                }

                return result;
            }

            /// <summary>
            /// One cost formula: Start is the amount at the range's first level, and Step is added
            /// for each level after it.
            /// </summary>
            public class CostStruct : ContentEntity
            {
                public Storage Storage;
                private readonly int _MoneyType; //: "moneyType": 5, // check dfs/MoneyTypes.json to map it with id
                public readonly int Start; //: "start": 30,
                public readonly int Step; //: "step": 12

                public CostStruct(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    
                    var values = new JsonUtils.GetValues(null, data);
                    
                    values.Get(out _MoneyType, "moneyType");
                    values.Get(out Start, "start");
                    values.Get(out Step, "step");
                }
                
                /// <summary>
                /// Resolved by Code on every read, like UpgradeResource; null when no MoneyType has
                /// that code.
                /// </summary>
                public MoneyType MoneyType
                {
                    get
                    {
                        foreach (var moneyType in Storage.MoneyTypes)
                        {
                            if (moneyType.Value.Code == _MoneyType)
                            {
                                return moneyType.Value;
                            }
                        }

                        return null;
                    }
                }
            }
        }
        
    }
}
