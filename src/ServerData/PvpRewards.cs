/*
 * Holds a list of score thresholds with money rewards, read from JSON. It answers which reward
 * lies just above, or at or below, a given score. Both lookups walk Rewards in stored order and
 * stop at the first threshold above the score, so they assume the list is ordered by ascending
 * Score.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;
using Assets.Scripts.Common;

namespace ServerData
{
    public class PvpRewards : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public List<RewardsItem> Rewards;

        public PvpRewards(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            Rewards = InitArrayRewards(storage, JsonUtils.GetList<object>(data, "rewards"));
        }

        private List<RewardsItem> InitArrayRewards(Storage storage, List<object> data)
        {
            var res = new List<RewardsItem>();
            foreach (var entry in data)
            {
                // Entries that are not dictionaries reach the RewardsItem constructor as null.
                res.Add(new RewardsItem(storage, entry as Dictionary<string, object>));
            }
            return res;
        }

        [CanBeNull]
        public RewardsItem GetNextReward(int currentScore)
        {
            foreach (var reward in Rewards)
            {
                if (currentScore < reward.Score)
                {
                    return reward;
                }
            }

            return null;
        }

        [CanBeNull]
        public RewardsItem GetPrevReward(int currentScore)
        {
            RewardsItem res = null;
            foreach (var reward in Rewards)
            {
                if (currentScore >= reward.Score)
                {
                    res = reward;
                }
                if (currentScore < reward.Score)
                {
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Chooses by highest Score, independent of list order.
        /// </summary>
        public RewardsItem GetMaxReward()
        {
            return Rewards.FindMax(r => r.Score);
        }

        public class RewardsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int Score;
            private readonly int _MoneyType;
            public readonly int Amount;

            public RewardsItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                v.Get(out Score, "score");
                v.Get(out _MoneyType, "moneyType");
                v.Get(out Amount, "amount");
            }

            /// <summary>
            /// Scans Storage.MoneyTypes on each read and matches on each entry's Code rather than
            /// its key. Returns null when no code matches.
            /// </summary>
            public MoneyType MoneyType
            {
                get
                {
                    foreach (var data in Storage.MoneyTypes)
                    {
                        if (data.Value.Code == _MoneyType)
                        {
                            return data.Value;
                        }
                    }

                    return null;
                }
            }
        }
    }
}
