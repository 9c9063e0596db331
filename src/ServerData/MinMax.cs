/*
 * Wraps a pair of float bounds read from a server data dictionary. MinMax hands its whole
 * dictionary to the nested Limits, which reads the "min" and "max" keys, each falling back to 0
 * when absent.
 */
using System.Collections.Generic;

using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class MinMax : ContentEntity
    {
        public Storage Storage;

        public readonly Limits Data;

        public MinMax(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            GetValues jsonData = new GetValues(null,  data);
            // Limits gets this same dictionary rather than a nested object, so "min" and "max" sit
            // at this object's top level.
            Data = new Limits(storage, data);
        }

        public class Limits : ContentEntity
        {
            public Storage Storage;

            public readonly float Min;

            public readonly float Max;

            public Limits(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);

                jsonData.Get(out Min,                         "min", default(float));
                jsonData.Get(out Max,                         "max", default(float));
            }
        }
    }
}
