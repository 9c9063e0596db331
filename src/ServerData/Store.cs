/*
 * Builds a store definition from a parsed dictionary. The constructor reads the scalar fields,
 * then turns the "categories", "discounts" and "updateTime" lists and the "resetPrice" hash into
 * nested objects, and each nested object gets the same Storage. Categories contain slots.
 * Categories, slots and the reset price keep referenced records only as integer ids or codes.
 * Their properties resolve these through Storage on every read, so construction only stores the
 * numbers and the lookups happen later.
 */
using System.Collections.Generic;

using Assets.Scripts.Common;

namespace ServerData
{
    public class Store : ContentEntity
    {
        /// <summary>
        /// Kept so IsCoopStore can reach the economic settings long after construction.
        /// </summary>
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public List<CategoriesItem> Categories;

        public List<DiscountsItem> Discounts;

        public List<string> UpdateTime;

        public readonly ResetPricePrice ResetPrice;

        public Store(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;
            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", 0);
            // Stored titles may contain a literal backslash followed by n. That two-character pair
            // becomes a real line break, so "A\nB" as stored turns into two lines.
            Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
            // Each list element becomes one item, in source order. An element that is not a
            // dictionary reaches the item constructor as null through the as cast.
            Categories = InitArrayCategories(storage, JsonUtils.GetList<object>(data, "categories"));
            Discounts = InitArrayDiscounts(storage, JsonUtils.GetList<object>(data, "discounts"));
            UpdateTime = InitArrayUpdateTime(storage, JsonUtils.GetList<object>(data, "updateTime"));
            // The whole "resetPrice" hash, taken with ContentEntity.GetHash, is wrapped in one
            // ResetPricePrice.
            ResetPrice = new ResetPricePrice(storage, ContentEntity.GetHash(data, "resetPrice"));
        }

        /// <summary>
        /// True for the store the economic settings name as the coop store.
        /// </summary>
        public bool IsCoopStore()
        {
            // Storage.EconomicSettings is read on every call, so the answer follows whatever store
            // the settings hold at that moment.
            return Storage.EconomicSettings.CoopStore == this;
        }

        private List<CategoriesItem> InitArrayCategories(Storage storage, List<object> data)
        {
            List<CategoriesItem> items = new List<CategoriesItem>();
            foreach (var item in data)
            {
                items.Add(new CategoriesItem(storage, item as Dictionary<string, object>));
            }
            return items;
        }

        private List<DiscountsItem> InitArrayDiscounts(Storage storage, List<object> data)
        {
            List<DiscountsItem> items = new List<DiscountsItem>();
            foreach (var item in data)
            {
                items.Add(new DiscountsItem(storage, item as Dictionary<string, object>));
            }
            return items;
        }

        private List<string> InitArrayUpdateTime(Storage storage, List<object> data)
        {
            List<string> items = new List<string>();
            foreach (var item in data)
            {
                // JsonUtils.CastToString converts each entry. The strings are kept as given and
                // are not parsed here.
                items.Add(JsonUtils.CastToString(item));
            }
            return items;
        }

        public class CategoriesItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// Raw id from "categoryId". The CategoryId property turns it into a StoreCategory.
            /// </summary>
            private readonly int _CategoryId;
            public StoreCategory CategoryId
            {
                get
                {
                    // The lookup runs through GetFrom in Storage.StoreCategorys on every access
                    // and is not cached. The property name is passed as the last argument.
                    return this.GetFrom<StoreCategory>(this.Storage.StoreCategorys, _CategoryId, "CategoryId");
                }
            }

            public List<Slot> Slots;
                
            public CategoriesItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _CategoryId, "categoryId", 0);
                Slots = InitArraySlots(storage, JsonUtils.GetList<object>(data, "slots"));
            }

            private List<Slot> InitArraySlots(Storage storage, List<object> data)
            {
                List<Slot> items = new List<Slot>();
                foreach (var item in data)
                {
                    items.Add(new Slot(storage, item as Dictionary<string, object>));
                }
                return items;
            }

            public class Slot : ContentEntity
            {
                public Storage Storage;

                /// <summary>
                /// Raw id from "bonus". The Bonus property resolves it against Storage.Bonuses on
                /// each read.
                /// </summary>
                private readonly int _Bonus;
                public Bonuses Bonus
                {
                    get
                    {
                        return this.GetFrom<Bonuses>(this.Storage.Bonuses, _Bonus, "Bonus");
                    }
                }

                public readonly Money Price;

                public readonly string Picture;

                public readonly int Sort;

                public Slot(Storage storage, Dictionary<string, object> data)
                {
                    this.Storage = storage;
                    var values = new JsonUtils.GetValues(null, data);
                    values.Get(out _Bonus, "bonus", 0);
                    // Storage is assigned above this line, and Money receives this.Storage. If the
                    // assignment moved below, Money would be handed a null storage.
                    Price = new Money(this.Storage, ContentEntity.GetHash(data, "price"));
                    Picture = values.GetString("picture", string.Empty).Replace("\\n", "\n");
                    values.Get(out Sort, "sort", 0);
                }
            }
        }

        public class DiscountsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int BuyCount;

            /// <summary>
            /// Read as a float with 0f as the fallback passed to Get. BuyCount pairs this discount
            /// with a purchase count.
            /// </summary>
            public readonly float Discount;

            public DiscountsItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out BuyCount, "buyCount", 0);
                values.Get(out Discount, "discount", 0f);
            }
        }

        public class ResetPricePrice : ContentEntity
        {
            public Storage Storage;

            private readonly int _MoneyType;
            public MoneyType MoneyType
            {
                get
                {
                    // The loop scans every entry of Storage.MoneyTypes and returns the first whose
                    // Code equals the stored number, or null when none does. Its cost grows with
                    // the number of money types.
                    foreach (var t in this.Storage.MoneyTypes)
                    {
                        if (t.Value.Code == _MoneyType)
                        {
                            return t.Value;
                        }
                    }
                    return null;
                }
            }

            public readonly int Money;

            public readonly int Step;

            public ResetPricePrice(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _MoneyType, "moneyType", 0);
                values.Get(out this.Money, "money", 0);
                values.Get(out Step, "step", 0);
            }
        }
    }
}
