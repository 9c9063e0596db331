/*
 * Wraps companion stats taken from one parsed JSON dictionary. The outer object passes that same
 * dictionary, not a nested key, to CompanionPropertiesData, so max_health and damage are read from
 * the top level of the data.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class CompanionProperties : ContentEntity
    {
        public Storage Storage;

        public readonly CompanionPropertiesData Data;

        public CompanionProperties(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            
            Data = new CompanionPropertiesData(storage, data);
        }

        

        public class CompanionPropertiesData : ContentEntity
        {
            public Storage Storage;

            public readonly Single MaxHealth;
            public readonly Single Damage;

            public CompanionPropertiesData(
                Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
            {
                Storage = storage;
                var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

                // This key uses an underscore, max_health, while the other records in this set use
                // camelCase keys.
                getValue.Get(out MaxHealth, "max_health");
                getValue.Get(out Damage, "damage");
            }

            

        }
    }
}
