/*
 * Describes a co-op setup as an id and an ordered list of bot entries read from the bots JSON
 * array. Each entry stores only a bot id and resolves the Bot from Storage.Bots when its property
 * is read, so the list holds ids rather than bot objects.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class CoopSettings : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public System.Collections.Generic.List<BotsItem> Bots;

        public CoopSettings(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Bots = InitArrayBots(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "bots"));
        }

        

        /// <summary>
        /// Creates one BotsItem per element, in array order. Duplicate ids are kept, so the same
        /// bot can appear more than once, and an empty array gives an empty list.
        /// </summary>
        private System.Collections.Generic.List<BotsItem> InitArrayBots(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<BotsItem>();
            foreach (var item in data) result.Add(new BotsItem(storage, item as System.Collections.Generic.Dictionary<string, object>));
            return result;
        }
        

        public class BotsItem : ContentEntity
        {
            public Storage Storage;

            private readonly Int32 _Bot;
            /// <summary>
            /// Resolved through GetFrom on every read, so a change to Storage.Bots shows up here
            /// without rebuilding the entry.
            /// </summary>
            public Bot Bot { get { return GetFrom(Storage.Bots, _Bot, "Bot"); } }

            public BotsItem(
                Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
            {
                Storage = storage;
                var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

                getValue.Get(out _Bot, "bot");
            }

            

        }
    }
}
