/*
 * Reads a country record from one parsed JSON dictionary: an id, the alpha2 string and a title.
 * Both strings, including alpha2, have escaped backslash-n pairs replaced by real line breaks.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class Countries : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Alpha2;
        public readonly String Title;

        public Countries(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Alpha2 = getValue.GetString("alpha2").Replace("\\n", "\n");
            Title = getValue.GetString("title").Replace("\\n", "\n");
        }

        

    }
}
