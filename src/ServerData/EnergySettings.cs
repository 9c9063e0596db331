/*
 * Parses energy settings: per-mode start costs, a low-energy level, and a list of price entries
 * that pair two money types. StartCost is a nested Fights object holding one cost list per fight
 * mode, each parsed the same way from its own key. GetPriceInfo and GetPriceInfoId search
 * MoneyPrices by the codes of both money types. Each entry's types are resolved from
 * Storage.MoneyTypes during the search.
 */
using Assets.Scripts.Common;
using System.Collections.Generic;

namespace ServerData
{
    public class EnergySettings : ContentEntity
    {
        public Storage Storage;
        #region VAR
        public readonly int Id;
        public readonly Fights StartCost;
        public readonly int EnergyLowLevel;
        /// <summary>
        /// Searched linearly by GetPriceInfo and GetPriceInfoId.
        /// </summary>
        public List<MoneyPricesItem> MoneyPrices;
        #endregion

        public EnergySettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            #region INIT
            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            // GetHash supplies an empty dictionary when startCost is absent, so Fights is still
            // constructed.
            StartCost = new Fights(storage, GetHash(data, "startCost"));
            // Read as a plain integer; this class does not compare anything against it.
            JsonGet.Get(out EnergyLowLevel, "energyLowLevel");
            MoneyPrices = InitArrayMoneyPrices(storage, JsonUtils.GetList<object>(data, "moneyPrices"));
            #endregion
        }

        public MoneyPricesItem GetPriceInfo(int moneyCode, int priceCode)
        {
            // Returns the first entry whose money and price type codes both match, or null. Per
            // entry, MoneyType scans Storage.MoneyTypes, and PriceType scans it again only when
            // the money code already matched. Example: codes 2 and 1 match an entry with moneyType
            // 2 and priceType 1, but not one with 1 and 2.
            return MoneyPrices.Find(item => item.MoneyType.Code == moneyCode && item.PriceType.Code == priceCode);
        }

        public int GetPriceInfoId(int moneyCode, int priceCode)
        {
            // Uses the same match as GetPriceInfo but returns the list index, or -1 when nothing
            // matches.
            return MoneyPrices.FindIndex(item => item.MoneyType.Code == moneyCode && item.PriceType.Code == priceCode);
        }


        #region Initialization
        private List<MoneyPricesItem> InitArrayMoneyPrices(Storage storage, List<object> data)
        {
            var arr = new List<MoneyPricesItem>();
            foreach (object item in data)
            {
                // Entries keep data order, which the index returned by GetPriceInfoId depends on.
                arr.Add(new MoneyPricesItem(storage, item as Dictionary<string, object>));
            }
            return arr;
        }


        #endregion

        #region Types
        /// <summary>
        /// Each list holds the costs for one fight mode; all six are parsed identically from keys
        /// of the same name.
        /// </summary>
        public class Fights : ContentEntity
        {
            public Storage Storage;
            #region VAR
            public List<Money> Pvp;
            public List<Money> Mission;
            public List<Money> Terror;
            public List<Money> Mine;
            public List<Money> Base;
            public List<Money> Assault;
            #endregion

            public Fights(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                Pvp = InitArrayPvp(storage, JsonUtils.GetList<object>(data, "pvp"));
                Mission = InitArrayMission(storage, JsonUtils.GetList<object>(data, "mission"));
                Terror = InitArrayTerror(storage, JsonUtils.GetList<object>(data, "terror"));
                Mine = InitArrayMine(storage, JsonUtils.GetList<object>(data, "mine"));
                Base = InitArrayBase(storage, JsonUtils.GetList<object>(data, "base"));
                Assault = InitArrayAssault(storage, JsonUtils.GetList<object>(data, "assault"));
                #endregion
            }


            #region Initialization
            /// <summary>
            /// The six InitArray helpers differ only in the key their list comes from; each maps
            /// every entry to a Money, in order.
            /// </summary>
            private List<Money> InitArrayPvp(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }

            private List<Money> InitArrayMission(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }

            private List<Money> InitArrayTerror(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }

            private List<Money> InitArrayMine(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }

            private List<Money> InitArrayBase(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }

            private List<Money> InitArrayAssault(Storage storage, List<object> data)
            {
                var arr = new List<Money>();
                foreach (object item in data)
                {
                    arr.Add(new Money(storage, item as Dictionary<string, object>));
                }
                return arr;
            }


            #endregion

        }
        public class MoneyPricesItem : ContentEntity
        {
            public Storage Storage;
            #region VAR
            /// <summary>
            /// Both type fields hold money type codes, not storage keys; the properties below
            /// resolve them.
            /// </summary>
            readonly int _MoneyType;
            /// <summary>
            /// Money and Price are the integer amounts parsed alongside the two codes.
            /// </summary>
            public readonly int Money;
            readonly int _PriceType;
            public readonly int Price;
            #endregion

            public MoneyPricesItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                JsonGet.Get(out _MoneyType, "moneyType");
                JsonGet.Get(out Money, "money");
                JsonGet.Get(out _PriceType, "priceType");
                JsonGet.Get(out Price, "price");
                #endregion
            }

            #region Properties
            public MoneyType MoneyType
            {
                get
                {
                    // Matches on Code across all money types and returns null when none matches;
                    // PriceType does the same with the price code.
                    foreach (var item in Storage.MoneyTypes)
                    {
                        if (item.Value.Code == _MoneyType)
                            return item.Value;
                    }
                    return null;
                }
            }
            public MoneyType PriceType
            {
                get
                {
                    foreach (var item in Storage.MoneyTypes)
                    {
                        if (item.Value.Code == _PriceType)
                            return item.Value;
                    }
                    return null;
                }
            }
            #endregion
        }
        #endregion
        
    }
}
