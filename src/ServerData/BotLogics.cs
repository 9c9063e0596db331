/*
 * Reads a bot logic record from one parsed JSON dictionary: an id, a name, info text, and primary
 * and secondary weapon types, all taken as plain strings.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class BotLogics : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Name;
        public readonly String Info;
        public readonly String WeaponType;
        public readonly String SecondaryWeaponType;

        public BotLogics(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Name = getValue.GetString("name").Replace("\\n", "\n");
            Info = getValue.GetString("info").Replace("\\n", "\n");
            WeaponType = getValue.GetString("weaponType").Replace("\\n", "\n");
            // Both weapon types stay raw strings and are neither converted to enums nor looked up
            // in Storage.
            SecondaryWeaponType = getValue.GetString("secondaryWeaponType").Replace("\\n", "\n");
        }

        

    }
}
