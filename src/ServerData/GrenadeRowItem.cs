/*
 * Reads one grenade damage row. GrenadeRowItem passes its whole dictionary to RowInfo, which takes
 * the damage type and the damage for armored and non-armored targets from that same level rather
 * than from a nested key.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class GrenadeRowItem : ContentEntity
    {
        public Storage Storage;

        public readonly RowInfo Data;

        public GrenadeRowItem(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            Data = new RowInfo(storage, data);
        }

        public class RowInfo : ContentEntity
        {
            public Storage Storage;

            public readonly DamageTypesE DamageType;
            public readonly int DamageForNonArmoredTargets;
            public readonly int DamageForArmoredTargets;

            public RowInfo(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                var getValues = new JsonUtils.GetValues(null, data);

                // A missing damageType yields None; absent damage values are 0.
                DamageType = (DamageTypesE) JsonUtils.ParseEnum(data, "damageType", DamageTypesE.None);
                getValues.Get( out DamageForNonArmoredTargets,              "damageForNonArmoredTargets",               0);
                getValues.Get( out DamageForArmoredTargets,              "damageForArmoredTargets",               0);

            }

            /// <summary>
            /// None is 0, so it is also the value of an unassigned field of this type.
            /// </summary>
            public enum DamageTypesE
            {
                None              = 0,
                useGrenadeSettings= 1,
                dotOnly           = 2,
                explosive         = 3
            }
        }
    }
}
