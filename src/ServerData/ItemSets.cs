/*
 * Reads an item set from parsed JSON: a title, a picture, a bonus skill code with its value, and a
 * list of entries that each hold an item id. Ids and codes are stored raw and are resolved against
 * the shared Storage only when a property is read, so Storage must hold skills and items by then.
 * AvailItems crosses the current user's items with the set's entries to find which members the
 * user owns.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
    public class ItemSets : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public List<ItemsItem> Items;

        private readonly string _SkillId;
        public readonly int SkillValue;

        public readonly string Picture;

        public ItemSets(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var g = new JsonUtils.GetValues(null, data);
            g.Get(out Id, "id", default(int));
            Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
            // Each element of the "items" list becomes an ItemsItem. An element that is not a
            // dictionary is passed on as null by the as-cast.
            Items = InitArrayItems(storage, JsonUtils.GetList<object>(data, "items"));
            g.Get(out _SkillId, "skillId", string.Empty);
            g.Get(out SkillValue, "skillValue", default(int));
            Picture = g.GetString("picture", string.Empty).Replace("\\n", "\n");
        }

        /// <summary>
        /// Scans Storage.Skills in order and returns the first skill whose Code equals the stored
        /// code, or null when none matches. SkillName returns the raw code instead.
        /// </summary>
        public Skill SkillId
        {
            get
            {

                foreach (var kvp in Storage.Skills)
                {
                    if (kvp.Value.Code == _SkillId)
                        return kvp.Value;
                }
                return null;

            }
        }

        private List<ItemSets.ItemsItem> InitArrayItems(Storage storage, List<object> data)
        {
            var result = new List<ItemSets.ItemsItem>();
            foreach (var j in data)
            {
                result.Add(new ItemSets.ItemsItem(storage, j as Dictionary<string, object>));
            }
            return result;
        }

        public string SkillName
        {
            get
            {
                return _SkillId;
            }
        }


        /// <summary>
        /// The result follows the order of the user's items, not the order of the set. It is empty
        /// when there is no user info.
        /// </summary>
        public List<Item> AvailItems()
        {

            var result = new List<Item>();

            var userInfo = ServerSide.UserInfo.GetUserInfo();
            if (userInfo == null)
            {
                return result;
            }

            foreach (var userInfoItem in userInfo.GetAllItems())
            {
                // Find returns the first entry whose resolved item id matches, so each owned item
                // adds at most one set entry.
                var setItem = Items.Find(item => item.ItemId.Id == userInfoItem.Id);
                if (setItem != null)
                {
                    result.Add(setItem.ItemId);
                }
            }
            return result;
        }
        public class ItemsItem : ContentEntity
        {
            public Storage Storage;

            private readonly int _ItemId;

            public ItemsItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var g = new JsonUtils.GetValues(null, data);
                g.Get(out _ItemId, "itemId", default(int));
            }

            public Item ItemId
            {
                get
                {
                    return GetFrom(Storage.Items, _ItemId, "ItemId");
                }
            }
        }
    }
}
