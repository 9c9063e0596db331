/*
 * Reads mine configuration from parsed JSON as a tree. It holds level entries with depth bounds
 * (each with its own resource deposits and build prices), per-resource skill bindings, a drone
 * slot count, drone prices and a speed multiplier. Money types and skills are stored as raw codes
 * and matched against Storage.MoneyTypes and Storage.Skills each time a property is read. Each
 * match is a linear scan that returns the first match or null. Nothing is cached, so these getters
 * reflect the Storage at the moment of the call.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
    public class MinesSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public List<LevelsItem> Levels;

        public readonly int GuarantedCount;

        public List<ResourcesItem> Resources;

        public readonly int MineResourseTutorialLimit;

        public readonly int DronesSlots;

        /// <summary>
        /// Filled in the constructor from the "dronesBuyPrices" hash, with keys and values cast to
        /// int. Two keys that cast to the same int make Dictionary.Add throw. Readonly fixes only
        /// the reference, so the contents can still change.
        /// </summary>
        public readonly Dictionary<int, int> DronesBuyPrices = new Dictionary<int, int>();

        public readonly float SpeedMultiplier;

        public MinesSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var g = new JsonUtils.GetValues(null, data);
            g.Get(out Id, "id", default(int));
            // Levels and Resources keep the order of their JSON lists. A non-dictionary element
            // reaches the item constructor as null through the as-cast.
            Levels = InitArrayLevels(storage, JsonUtils.GetList<object>(data, "levels"));
            g.Get(out GuarantedCount, "guarantedCount", default(int));
            Resources = InitArrayResources(storage, JsonUtils.GetList<object>(data, "resources"));
            g.Get(out MineResourseTutorialLimit, "mineResourseTutorialLimit", default(int));
            g.Get(out DronesSlots, "dronesSlots", default(int));
            foreach (var v in GetHash(data, "dronesBuyPrices"))
            {
                DronesBuyPrices.Add(JsonUtils.CastToInt(v.Key), JsonUtils.CastToInt(v.Value));
            }
            g.Get(out SpeedMultiplier, "speedMultiplier", default(float));
        }

        private List<LevelsItem> InitArrayLevels(Storage storage, List<object> data)
        {
            var result = new List<LevelsItem>();
            foreach (var j in data)
            {
                result.Add(new LevelsItem(storage, j as Dictionary<string, object>));
            }
            return result;
        }

        private List<ResourcesItem> InitArrayResources(Storage storage, List<object> data)
        {
            var result = new List<ResourcesItem>();
            foreach (var j in data)
            {
                result.Add(new ResourcesItem(storage, j as Dictionary<string, object>));
            }
            return result;
        }

        /// <summary>
        /// One level entry: a base distance limit, depth bounds, an exhaustion notification percent
        /// and the deposits it offers.
        /// </summary>
        public class LevelsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int MaxBaseDistance;

            public readonly int DepthMin;

            public readonly int DepthMax;

            public readonly int ExhauseNotificationPercent;

            public List<Resource> Resources;


            public LevelsItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var g = new JsonUtils.GetValues(null, data);
                g.Get(out MaxBaseDistance, "maxBaseDistance", default(int));
                g.Get(out DepthMin, "depthMin", default(int));
                g.Get(out DepthMax, "depthMax", default(int));
                g.Get(out ExhauseNotificationPercent, "exhauseNotificationPercent", default(int));
                // Builds the nested Resource list with the same Storage, so its Type lookups work
                // later.
                Resources = InitArrayResources(storage, JsonUtils.GetList<object>(data, "resources"));
            }

            private List<Resource> InitArrayResources(Storage storage, List<object> data)
            {
                var result = new List<Resource>();
                foreach (var j in data)
                {
                    result.Add(new Resource(storage, j as Dictionary<string, object>));
                }
                return result;
            }

            /// <summary>
            /// One deposit type inside a level: counts and value limits read as plain ints, plus a
            /// list of Money build costs.
            /// </summary>
            public class Resource : ContentEntity
            {
                public Storage Storage;

                private readonly int _Type;

                public readonly int DepositsCount;

                public readonly int GuarantedCount;

                public readonly int ValueSum;

                public readonly int ValueMin;

                public readonly int ValueMax;

                public List<Money> BuildPrice;


                public Resource(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    var g = new JsonUtils.GetValues(null, data);
                    g.Get(out _Type, "type", default(int));
                    g.Get(out DepositsCount, "depositsCount", default(int));
                    g.Get(out GuarantedCount, "guarantedCount", default(int));
                    g.Get(out ValueSum, "valueSum", default(int));
                    g.Get(out ValueMin, "valueMin", default(int));
                    g.Get(out ValueMax, "valueMax", default(int));
                    // Each BuildPrice entry becomes a Money bound to the same Storage.
                    BuildPrice = InitArrayBuildPrice(storage, JsonUtils.GetList<object>(data, "buildPrice"));
                }

                /// <summary>
                /// Compares the integer code with MoneyType.Code over Storage.MoneyTypes and
                /// returns null if none matches. Json serialization skips it.
                /// </summary>
                [JsonIgnore]
                public MoneyType Type
                {
                    get
                    {
                        foreach (var kvp in Storage.MoneyTypes)
                        {
                            if (kvp.Value.Code == _Type)
                                return kvp.Value;
                        }
                        return null;
                    }
                }

                private List<Money> InitArrayBuildPrice(Storage storage, List<object> data)
                {
                    var result = new List<Money>();
                    foreach (var j in data)
                    {
                        result.Add(new Money(storage, j as Dictionary<string, object>));
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Binds one money type to four skill codes. Each code is resolved by its own property with
        /// the same first-match-or-null scan over Storage.Skills.
        /// </summary>
        public class ResourcesItem : ContentEntity
        {
            public Storage Storage;

            private readonly int _MoneyType;

            private readonly string _AvailableLevelSkill;

            private readonly string _SpeedSkill;

            private readonly string _SpeedPercentSkill;

            private readonly string _CapacitySkill;


            public ResourcesItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var g = new JsonUtils.GetValues(null, data);
                g.Get(out _MoneyType, "moneyType", default(int));
                // The four codes are kept as strings and compared with Skill.Code on each read.
                g.Get(out _AvailableLevelSkill, "availableLevelSkill", string.Empty);
                g.Get(out _SpeedSkill, "speedSkill", string.Empty);
                g.Get(out _SpeedPercentSkill, "speedPercentSkill", string.Empty);
                g.Get(out _CapacitySkill, "capacitySkill", string.Empty);
            }

            /// <summary>
            /// Scans Storage.MoneyTypes for the first entry whose Code equals the stored int, and
            /// returns null when none does.
            /// </summary>
            public MoneyType MoneyType
            {
                get
                {
                    foreach (var kvp in Storage.MoneyTypes)
                    {
                        if (kvp.Value.Code == _MoneyType)
                            return kvp.Value;
                    }
                    return null;
                }
            }

            public Skill AvailableLevelSkill
            {
                get
                {
                    // String == is an exact ordinal comparison, so case and every character must
                    // match the skill's Code. Each read rescans the whole dictionary.
                    foreach (var kvp in Storage.Skills)
                    {
                        if (kvp.Value.Code == _AvailableLevelSkill)
                            return kvp.Value;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Uses the same scan, matched against the speed skill code.
            /// </summary>
            public Skill SpeedSkill
            {
                get
                {
                    foreach (var kvp in Storage.Skills)
                    {
                        if (kvp.Value.Code == _SpeedSkill)
                            return kvp.Value;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Uses the same scan, matched against the speed percent skill code.
            /// </summary>
            public Skill SpeedPercentSkill
            {
                get
                {
                    foreach (var kvp in Storage.Skills)
                    {
                        if (kvp.Value.Code == _SpeedPercentSkill)
                            return kvp.Value;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Uses the same scan, matched against the capacity skill code.
            /// </summary>
            public Skill CapacitySkill
            {
                get
                {
                    foreach (var kvp in Storage.Skills)
                    {
                        if (kvp.Value.Code == _CapacitySkill)
                            return kvp.Value;
                    }
                    return null;
                }
            }
        }
    }
}
