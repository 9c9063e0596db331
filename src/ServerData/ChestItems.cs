/*
 * Describes one possible content entry of a chest, read from a JSON dictionary. An entry holds the
 * owning chest, an item or money type with its count, a level window, a weight and a display
 * order, plus restriction and bonus lists built from nested arrays. Chest and item references are
 * kept as raw ids and are looked up in Storage on each property read. The money type is searched
 * once by Code and then cached.
 */
using System;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class ChestItems: ContentEntity
    {
        public Storage Storage; public readonly int Id; private readonly int _ChestId; public readonly string Group; public readonly bool IsExclusive; public List<RestrictionType> Restrictions; public List<Bonus> Bonus; private readonly int _ItemId; private readonly int _MoneyType; private MoneyType _MoneyTypeObj; public readonly int Count; public readonly int LevelMin; public readonly int LevelMax; public readonly int Weight; public readonly int Order;
        public ChestItems(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            getValues.Get(out _ChestId, "chestId", 0);
            Group = getValues.GetString("group", String.Empty).Replace("\\n", "\n");
            getValues.Get(out IsExclusive, "isExclusive", false);
            Restrictions = (InitArrayRestrictions(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "restrictions")));
            Bonus = (InitArrayBonus(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "bonus")));
            getValues.Get(out _ItemId, "itemId", 0);
            getValues.Get(out _MoneyType, "moneyType", 0);
            getValues.Get(out Count, "count", 0);
            getValues.Get(out LevelMin, "levelMin", 0);
            getValues.Get(out LevelMax, "levelMax", 0);
            getValues.Get(out Weight, "weight", 0);
            getValues.Get(out Order, "order", 0);
        }
    
        /// <summary>
        /// Nothing is cached here: each read calls GetFrom with the stored id, so the result
        /// follows the current contents of Storage.Chests, and ItemId below works the same way.
        /// </summary>
        public Chests ChestId { get { return this.GetFrom(Storage.Chests, _ChestId, "ChestId"); } }
        public Item ItemId { get { return this.GetFrom(Storage.Items, _ItemId, "ItemId"); } }
        /// <summary>
        /// Matches on MoneyType.Code rather than on an id; a miss leaves the cache null, so the
        /// search repeats on later reads.
        /// </summary>
        public MoneyType MoneyType { get { return _MoneyTypeObj ?? (_MoneyTypeObj = Assets.Scripts.Common.Utils.FindValue(Storage.MoneyTypes, item => item.Code == _MoneyType)); } }

        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var result = new List<RestrictionType>();
            foreach (var item in data) result.Add(new RestrictionType(storage, item as Dictionary<string, object>));
            return result;
        }

        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            var result = new List<Bonus>();
            foreach (var item in data) result.Add(new Bonus(storage, item as Dictionary<string, object>));
            return result;
        }
    }
}
