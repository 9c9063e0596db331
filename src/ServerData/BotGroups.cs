/*
 * Reads a bot group's id and title from one parsed JSON dictionary, and escaped backslash-n pairs
 * in the title become real line breaks.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class BotGroups : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Title;

        public BotGroups(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Title = getValue.GetString("title").Replace("\\n", "\n");
        }

        

    }
}
