/*
 * Holds one platform entry parsed from server JSON: its id, title, code and store link. Each
 * string field defaults to empty, and escaped backslash-n sequences are turned into line breaks.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class Platforms : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly string Code;
        public readonly string AppStoreURL;

        public Platforms(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
            Code = get.GetString("code", string.Empty).Replace("\\n", "\n");
            AppStoreURL = get.GetString("appStoreURL", string.Empty).Replace("\\n", "\n");
        }
    }
}
