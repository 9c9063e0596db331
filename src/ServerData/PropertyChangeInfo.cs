/*
 * Wraps a timed property change read from server JSON. The constructor hands the whole dictionary
 * to a nested ChangeInfo, which reads percent, duration and coolingDuration as floats, each
 * defaulting to 0.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PropertyChangeInfo : ContentEntity
    {
        public Storage Storage;

        public readonly ChangeInfo Data;

        public PropertyChangeInfo(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            // ChangeInfo reads from the same top-level dictionary, not from a nested object.
            Data = new ChangeInfo(storage, data);
        }
        public class ChangeInfo : ContentEntity
        {
            public Storage Storage;

            public readonly float Percent;
            public readonly float Duration;
            public readonly float CoolingDuration;

            public ChangeInfo(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                get.Get(out Percent, "percent", 0.0f);
                get.Get(out Duration, "duration", 0.0f);
                get.Get(out CoolingDuration, "coolingDuration", 0.0f);
            }
        }
    }
}
