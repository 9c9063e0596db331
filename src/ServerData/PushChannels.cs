/*
 * Holds one push notification channel from server JSON: an id, a channel id string and a title.
 * PushNotifications finds its channel by comparing its stored channel code with ChannelId.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PushChannels : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string ChannelId;
        public readonly string Title;

        public PushChannels(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            ChannelId = get.GetString("channelId", string.Empty).Replace("\\n", "\n");
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
        }
    }
}
