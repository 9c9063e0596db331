/*
 * Wraps a colour record from server data. The r, g, b and a channels are read as floats into a
 * nested Component built from the same dictionary.
 */
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;
using System.Collections.Generic;
namespace ServerData
{
    public class RgbaColor : ContentEntity
    {
        public Storage Storage;
        public readonly Component Data;

        public RgbaColor(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);
            // The components are read from the same dictionary, not from a nested object.
            Data = new Component(storage, data);
        }

        /// <summary>
        /// Holds the four float channels, read from the keys "r", "g", "b" and "a".
        /// </summary>
        public class Component : ContentEntity
        {
            public Storage Storage;
            public readonly float R;
            public readonly float G;
            public readonly float B;
            public readonly float A;

            public Component(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var values = new GetValues(null, data);
                values.Get(out R, "r");
                values.Get(out G, "g");
                values.Get(out B, "b");
                values.Get(out A, "a");
            }
        }
    }
}
