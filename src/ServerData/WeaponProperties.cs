/*
 * Wraps a set of weapon stats read from a parsed JSON map. The stats come from the same top-level
 * map, not from a nested object, so damage, ammo and the other stat keys sit beside whatever else
 * the outer map holds.
 */
using Assets.Scripts.Common;
using System.Collections.Generic;

namespace ServerData
{
    public class WeaponProperties : ContentEntity
    {
        public Storage Storage;

        public readonly WeaponPropertiesData Data;

        public WeaponProperties(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            // The whole map is handed on unchanged, so WeaponPropertiesData looks for its keys at
            // the top level.
            Data = new WeaponPropertiesData(storage, data);
        }

        public class WeaponPropertiesData : ContentEntity
        {
            public Storage Storage;

            public readonly float Damage;
            public readonly float Ammo;
            public readonly float FireRate;
            public readonly float Recoil;
            public readonly float CritMultiplier;
            public readonly float Scatter;

            public WeaponPropertiesData(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);
                values.Get(out Damage, "damage", Damage);
                values.Get(out Ammo, "ammo", Ammo);
                // Keys here are snake_case (fire_rate, crit_multiplier), unlike the camelCase keys
                // read by the other records.
                values.Get(out FireRate, "fire_rate", FireRate);
                values.Get(out Recoil, "recoil", Recoil);
                values.Get(out CritMultiplier, "crit_multiplier", CritMultiplier);
                values.Get(out Scatter, "scatter", Scatter);
            }
        }
    }
}
