/*
 * Describes one store entry read from a dictionary. The item and two money-type references are
 * kept as integers and resolved through Storage each time their properties are read, and the
 * "bonus" list becomes Bonus objects. GetTechnology, GetItem and GetMoney give the entry's
 * technology, item or money type. GetItem and GetMoney prefer the directly referenced value and
 * otherwise look only at the first bonus.
 */
using System.Collections.Generic;

using Assets.Scripts.Common;

namespace ServerData
{
    public class StoreItems : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly int Group;

        public List<Bonus> Bonus;

        private readonly int _Item;
        public Item Item
        {
            get
            {
                // Resolved from Storage.Items through GetFrom on every read.
                return this.GetFrom<Item>(this.Storage.Items, _Item, "Item");
            }
        }

        private readonly int _Money;
        public MoneyType Money
        {
            get
            {
                // Linear scan of Storage.MoneyTypes by Code. It returns null when no type has code
                // _Money.
                foreach (var t in this.Storage.MoneyTypes)
                {
                    if (t.Value.Code == _Money)
                    {
                        return t.Value;
                    }
                }
                return null;
            }
        }

        public readonly int Count;

        private readonly int _PriceType;
        public MoneyType PriceType
        {
            get
            {
                // Same scan as Money but against _PriceType, so the two properties can name
                // different money types.
                foreach (var t in this.Storage.MoneyTypes)
                {
                    if (t.Value.Code == _PriceType)
                    {
                        return t.Value;
                    }
                }
                return null;
            }
        }

        public readonly int Price;

        public readonly int Weight;

        public readonly int Order;

        public StoreItems(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;
            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", 0);
            values.Get(out Group, "group", 0);
            // Each element of "bonus" becomes one Bonus in source order. Bonus[0] is the one the
            // getters below inspect.
            this.Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
            values.Get(out _Item, "item", 0);
            values.Get(out _Money, "money", 0);
            values.Get(out Count, "count", 0);
            values.Get(out _PriceType, "priceType", 0);
            values.Get(out Price, "price", 0);
            values.Get(out Weight, "weight", 0);
            values.Get(out Order, "order", 0);
        }

        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            List<Bonus> items = new List<Bonus>();
            foreach (var item in data)
            {
                items.Add(new Bonus(storage, item as Dictionary<string, object>));
            }
            return items;
        }

        public Technology GetTechnology()
        {
            // Only Bonus[0] is checked, so a technology in a later bonus is not found. An empty
            // list yields null.
            if (Bonus.Count > 0 && Bonus[0].DataIsTechnology())
            {
                return Bonus[0].DataAsTechnology().Technology;
            }
            return null;
        }

        public Item GetItem()
        {
            // The Item getter runs its lookup here, and a second time on return when the result is
            // not null.
            if (Item != null)
                return Item;
            if (Bonus.Count > 0 && Bonus[0].DataIsItem())
            {
                return Bonus[0].DataAsItem().Id;
            }
            return null;
        }

        public MoneyType GetMoney()
        {
            // For example, when _Money matches no money type, Money is null and a first bonus that
            // is money supplies the type instead.
            if (Money != null)
                return Money;
            if (Bonus.Count > 0 && Bonus[0].DataIsMoney())
            {
                return Bonus[0].DataAsMoney().Data.MoneyType;
            }
            return null;
        }
    }
}
