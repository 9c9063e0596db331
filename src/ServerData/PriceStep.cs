/*
 * Holds a server price-step record whose nested struct reads a money type code, a base amount and
 * a per-level step. GetPriceForLevel turns these into a linear price.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    public class PriceStep : ContentEntity
    {
        public Storage Storage;

        /// <summary>
        /// Start multi upgrade price
        /// </summary>
        public readonly PriceStepStruct Data;

        public PriceStep(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);

            // The nested struct reads the same dictionary as this record.
            Data = new PriceStepStruct(storage, data);

        }

        /// <summary>
        /// The price grows linearly with level. For example, MoneyMin 100, Step 25 and level 3 give
        /// 175.
        /// </summary>
        public int GetPriceForLevel(int level)
        {
            return Data.MoneyMin + level * Data.Step;
        }

        public class PriceStepStruct : ContentEntity
        {
            public Storage Storage;
            private readonly int _MoneyType;
            /// <summary>
            /// Cache for the MoneyType lookup. If no type matches the code, the cache stays null
            /// and the lookup repeats on each access.
            /// </summary>
            private MoneyType _MoneyTypeObj = null;
            public readonly int MoneyMin;
            public readonly int Step;

            public PriceStepStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var values = new GetValues(null, data);

                // Reads the "moneyType", "moneyMin" and "step" keys from the record.
                values.Get(out _MoneyType, "moneyType");
                values.Get(out MoneyMin, "moneyMin");
                values.Get(out Step, "step");

            }

            /// <summary>
            /// Money type mask
            /// </summary>
            public MoneyType MoneyType { get { return _MoneyTypeObj ?? (_MoneyTypeObj = Storage.MoneyTypes.FindValue<Int32, MoneyType>(item => item.Code == _MoneyType)); } }
        }
    }
}
