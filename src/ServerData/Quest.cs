/*
 * Holds one quest record parsed from JSON: a group, a level window, an order value, a list of
 * targets and a reward bonus id. The bonus id is kept as an integer and resolved through
 * Storage.Bonuses each time RewardBonusId is read.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace ServerData
{
    public class Quest : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly int Group;
        public readonly int LevelMin;
        public readonly int LevelMax;
        public List<Target> Targets;
        private readonly int _RewardBonusId;
        public readonly int Order;

        public Quest(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            v.Get(out Group, "group");
            v.Get(out LevelMin, "levelMin");
            v.Get(out LevelMax, "levelMax");
            Targets = InitArrayTargets(storage, JsonUtils.GetList<object>(data, "targets"));
            v.Get(out _RewardBonusId, "rewardBonusId");
            v.Get(out Order, "order");
        }

        public Bonuses RewardBonusId { get => GetFrom(Storage.Bonuses, _RewardBonusId, nameof(RewardBonusId)); }

        private List<Target> InitArrayTargets(Storage storage, List<object> data)
        {
            var res = new List<Target>();
            foreach (var entry in data)
            {
                // Entries that are not dictionaries reach the Target constructor as null.
                res.Add(new Target(storage, entry as Dictionary<string, object>));
            }
            return res;
        }
    }
}
