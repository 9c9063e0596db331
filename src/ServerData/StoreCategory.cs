/*
 * Holds one store category read from a dictionary: an integer id and a title whose literal
 * backslash-n pairs become line breaks.
 */
using System.Collections.Generic;

using Assets.Scripts.Common;

namespace ServerData
{
    public class StoreCategory : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public StoreCategory(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;
            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", 0);
            Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
        }
    }
}
