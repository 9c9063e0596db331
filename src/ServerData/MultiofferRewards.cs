/*
 * Holds one multioffer reward and exposes it through IReward. The constructor reads ids, count,
 * weight, order and a list of bonuses, and the item and money type are resolved from Storage when
 * read. The explicit interface members forward to the public fields or pick out one specific kind
 * of bonus.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using UI.Screens.Bank;
using UI.Screens.Chests;

namespace ServerData
{
    public class MultiofferRewards : ContentEntity, IReward
    {
        public Storage Storage;

        public readonly int Id;
        public readonly bool Special;
        private readonly int _Item;
        private readonly int _Money;
        private MoneyType _MoneyObj;
        public readonly int Count;

        public List<Bonus> Bonus;

        public readonly int Weight;
        public readonly int Order;

        public MultiofferRewards(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            getValues.Get(out Special,         "special",          false);
            getValues.Get(out _Item,           "item",             0);
            getValues.Get(out _Money,          "money",            0);
            getValues.Get(out Count,           "count",            0);
            Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
            getValues.Get(out Weight,          "weight",           0);
            getValues.Get(out Order,           "order",            0);
        }

        public Item Item
        {
            get { return this.GetFrom(this.Storage.Items, _Item, "Item"); }
        }

        public MoneyType Money
        {
            // The money type is found by code on first read and cached once it is non-null.
            get { return _MoneyObj ?? (_MoneyObj = Utils.FindValue(this.Storage.MoneyTypes, item => item.Code == _Money)); }
        }

        

        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            var list = new List<Bonus>();

            foreach(var o in data)
            {
                list.Add(new Bonus(storage, o as Dictionary<string, object>));
            }

            return list;
        }

        /// <summary>
        /// These explicit members are visible only through an IReward reference; code using the
        /// class type sees the fields instead.
        /// </summary>
        bool IReward.Special { get { return Special; } }

        List<Bonus> IReward.Bonus { get { return Bonus; } }

        Item IReward.Item { get { return Item; } }

        MoneyType IReward.Money { get { return Money; } }
        
        /// <summary>
        /// Returns the data of the first bonus whose data is premium, or null when there is none;
        /// any later premium bonuses are not seen.
        /// </summary>
        Bonus.Premium IReward.Premium {
            get
            {
                var found = Bonus.Find(bonus => bonus.DataIsPremium());
                return found == null ? null : found.DataAsPremium();
            }
        }
        
        /// <summary>
        /// Same first-match lookup, for the guard bonus.
        /// </summary>
        Bonus.Guard IReward.Guard {
            get
            {
                var found = Bonus.Find(bonus => bonus.DataIsGuard());
                return found == null ? null : found.DataAsGuard();
            }
        }
        
        int IReward.Count {
            get { return Count; }
        }
    }
}
