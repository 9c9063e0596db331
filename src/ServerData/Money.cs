/*
 * Holds an amount of one currency and finds the art for a currency code. MoneyStruct pairs a
 * currency code with a count, either parsed from a dictionary or built directly, and resolves the
 * code to a MoneyType by scanning Storage.MoneyTypes. Money wraps one MoneyStruct and sorts by
 * that MoneyType's order. The static sprite helpers find the MoneyType with a matching Code and
 * ask it for its small or big icon.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

using UnityEngine;


namespace ServerData
{
    public class Money : ContentEntity, IComparable<Money>
    {
        public Storage Storage;

        public readonly MoneyStruct Data;

        /// <summary>
        /// Code of the gem currency as a string; it matches MoneyType.Const.Gems.
        /// </summary>
        public const string GEMS_CODE = "2";

        /// <summary>
        /// Codes of the currencies the debug console always lists. Money and Crystal keep the codes
        /// of MoneyType.Const.Money and AdminInfo.MoneyCodes.MoneyCodeCrystal.
        /// </summary>
        public enum Types
        {
            Money = 1,
            Crystal = 8,
            Knowledge = 19,
            PvpHonor = 20,
            Sulfur = 21,
            Magnet = 22,
            TitaniumOre = 23,
            WoodpileCharcoal = 24,
            ElectrolyzedPowder = 25
        }

        public Money(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            GetValues jsonData = new GetValues(null,  data);

            Data = new MoneyStruct(storage, data);
        }

        /// <summary>
        /// Sorts by the resolved MoneyType, which orders by Ord and then Id, not by amount.
        /// </summary>
        public int CompareTo(Money other)
        {
            return Data.MoneyType.CompareTo(other.Data.MoneyType);
        }

        /// <summary>
        /// Returns null for a null storage or for a code that no MoneyType carries, so callers must
        /// handle a missing sprite.
        /// </summary>
        public static Sprite GetMoneySprite(Storage storage, int code)
        {
            if (storage == null) return null;
            
            var moneyType = GetMoneyType(storage, code);
            
            if (moneyType == null)
                return null;

            return moneyType.LoadSmallIconSprite();
        }
        
        /// <summary>
        /// Unlike GetMoneySprite, this checks neither storage nor the lookup result.
        /// </summary>
        public static Sprite GetMoneyRewardSprite(Storage storage, int code)
        {
            return GetMoneyType(storage, code).LoadBigIconSprite();
        }

        /// <summary>
        /// This method is quite slow and shouldn't be called every frame
        /// </summary>
        private static MoneyType GetMoneyType(Storage storage, int code)
        {
            return storage.MoneyTypes.FindValue(type => type.Code == code);
        }

        public class MoneyStruct : ContentEntity
        {
            public Storage Storage;

            private readonly int _MoneyType;

            public readonly int Money;


            /// <summary>
            /// Neither constructor sets these, so both flags start false.
            /// </summary>
            public bool IsWarehouseExceeded;
            public bool isHelicopterCapacityExceeded;
            
            public MoneyStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);
                jsonData.Get(out _MoneyType,      "moneyType", default(int));
                jsonData.Get(out Money,           "money", default(int));
            }
            /// <summary>
            /// Builds an amount without parsing, from a currency code and a count.
            /// </summary>
            public MoneyStruct(Storage storage, int code, int count)
            {
                Storage = storage;

                _MoneyType = code;
                Money = count;
            }

            /// <summary>
            /// Scans on every read and returns the first MoneyType whose Code equals the stored
            /// code, or null.
            /// </summary>
            public MoneyType MoneyType
            {
                get
                {
                    foreach (var money in Storage.MoneyTypes)
                    {
                        if (money.Value.Code == _MoneyType)
                            return money.Value;
                    }
                    return null;
                }
            }
        }
    }
}
