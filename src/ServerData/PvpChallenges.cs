/*
 * Holds a PvP challenge and its rewards for the first three places, read from server JSON. The
 * constructor takes the nested rewards object and builds a RewardsReward, which turns the place1,
 * place2 and place3 arrays into lists of ResourceStruct. Each ResourceStruct keeps a money type
 * code and an amount, and finds the matching MoneyType in Storage by code when read.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PvpChallenges : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly RewardsReward Rewards;

        public PvpChallenges(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            // Rewards come from the nested rewards object, not from the top-level dictionary.
            Rewards = new RewardsReward(storage, ContentEntity.GetHash(data, "rewards"));
        }
        public class RewardsReward : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// Each place keeps the order of its own JSON array.
            /// </summary>
            public List<ResourceStruct> Place1;
            public List<ResourceStruct> Place2;
            public List<ResourceStruct> Place3;

            public RewardsReward(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                Place1 = InitArrayPlace1(storage, JsonUtils.GetList<object>(data, "place1"));
                Place2 = InitArrayPlace2(storage, JsonUtils.GetList<object>(data, "place2"));
                Place3 = InitArrayPlace3(storage, JsonUtils.GetList<object>(data, "place3"));
            }

            #region Arrays Init

            /// <summary>
            /// The three helpers differ only in the array they are given; each makes one
            /// ResourceStruct per entry, and entries that are not dictionaries reach the
            /// constructor as null.
            /// </summary>
            private List<ResourceStruct> InitArrayPlace1(Storage storage, List<object> data)
            {
                var list = new List<ResourceStruct>();

                foreach (object anonymousData in data)
                    list.Add(new ResourceStruct(storage, anonymousData as Dictionary<string, object>));

                return list;
            }

            private List<ResourceStruct> InitArrayPlace2(Storage storage, List<object> data)
            {
                var list = new List<ResourceStruct>();

                foreach (object anonymousData in data)
                    list.Add(new ResourceStruct(storage, anonymousData as Dictionary<string, object>));

                return list;
            }

            private List<ResourceStruct> InitArrayPlace3(Storage storage, List<object> data)
            {
                var list = new List<ResourceStruct>();

                foreach (object anonymousData in data)
                    list.Add(new ResourceStruct(storage, anonymousData as Dictionary<string, object>));

                return list;
            }

            #endregion
            public class ResourceStruct : ContentEntity
            {
                public Storage Storage;
                /// <summary>
                /// Compared with MoneyType.Code, not with the table's dictionary key, when
                /// MoneyType is read.
                /// </summary>
                private readonly int _MoneyType;
                public readonly int Amount;

                public ResourceStruct(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var get = new JsonUtils.GetValues(null, data);
                    get.Get(out _MoneyType, "moneyType", 0);
                    get.Get(out Amount, "amount", 0);
                }
                public MoneyType MoneyType
                {
                    get
                    {
                        // Linear scan of Storage.MoneyTypes on each read; returns the first type
                        // whose Code equals the stored value, or null. With the fallback 0, a
                        // match appears only if some type has code 0.
                        foreach (KeyValuePair<int, MoneyType> item in Storage.MoneyTypes)
                        {
                            if (item.Value.Code == this._MoneyType)
                                return item.Value;
                        }
                        return null;
                    }
                }
            }
        }
    }
}
