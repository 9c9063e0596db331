/*
 * Reads a grenade table row whose data holds two nested hashes, "explosion" and "puddle", each
 * parsed as a GrenadeRowItem. The outer class hands its whole dictionary to TableRowInfo, which
 * does the reading.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public class GrenadeTableRow : ContentEntity
    {
        public Storage Storage;

        public readonly TableRowInfo Data;

        public GrenadeTableRow(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            Data = new TableRowInfo(storage, data);
        }

        public class TableRowInfo : ContentEntity
        {
            public Storage Storage;

            public readonly GrenadeRowItem Explosion;

            public readonly GrenadeRowItem Puddle;

            public TableRowInfo(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                var getValues = new JsonUtils.GetValues(null, data);

                // Both parts share this row's Storage, and each sub-hash supplies its own
                // damageType and damage values directly.
                Explosion = new GrenadeRowItem(this.Storage, GetHash(data, "explosion"));
                Puddle = new GrenadeRowItem(this.Storage, GetHash(data, "puddle"));
            }
        }
    }
}
