/*
 * Reads an upgrade record into a nested struct holding a minimum value and a step. Both are read
 * from the same dictionary as the outer record.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    public class Upgrade : ContentEntity
    {
        public Storage Storage;

        public readonly UpgradeStruct Data;

        public Upgrade(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);

            // The struct reads the same dictionary, not a nested object.
            Data = new UpgradeStruct(storage, data);

        }


        /// <summary>
        /// Holds the values read from the "minValue" and "step" keys.
        /// </summary>
        public class UpgradeStruct : ContentEntity
        {
            public Storage Storage;
            public readonly int MinValue;
            public readonly int Step;

            public UpgradeStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var values = new GetValues(null, data);

                values.Get(out MinValue, "minValue");
                values.Get(out Step, "step");

            }

        }
    }
}
