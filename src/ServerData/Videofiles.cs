/*
 * Reads one video entry from a parsed JSON map: an integer id plus code and file strings, each
 * with literal backslash-n sequences replaced by newlines.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class Videofiles : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Code;
        public readonly string File;

        public Videofiles(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", Id);
            Code = values.GetString("code", string.Empty).Replace("\\n", "\n");
            File = values.GetString("file", string.Empty).Replace("\\n", "\n");
        }
    }
}
