/*
 * Reads one tip from a parsed JSON map: an integer id and its text, with literal backslash-n
 * sequences in the text turned into newlines.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class Tips : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Text;

        public Tips(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", Id);
            Text = values.GetString("text", string.Empty).Replace("\\n", "\n");
        }
    }
}
