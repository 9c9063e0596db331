/*
 * Describes one push notification template read from server JSON: its type, texts, platform icons,
 * sound, settings visibility, inactivity duration and the base section it relates to. Enum fields
 * are parsed with JsonUtils.ParseEnum and fall back to a None member set to Int32.MaxValue, which
 * keeps None clear of the small ordinal values of the other members. The channel is stored as a
 * string and resolved against Storage.PushChannels by ChannelId whenever Channel is read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PushNotifications : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public enum TypeE
        {
            productionComplete,
            technologyFinish,
            operateInfoUpdate,
            droneReturn,
            gameUpdate,
            reactorFull,
            returnLetter,
            returnLetter3,
            returnLetter7,
            returnLetter28,
            citadelAttacked,
            duelEvent,
            patrolinfo,
            baseAttacked,
            /// <summary>
            /// Fallback passed to ParseEnum for the type field.
            /// </summary>
            None = Int32.MaxValue,
        }
        public readonly TypeE Type;
        /// <summary>
        /// A channel code compared with PushChannels.ChannelId, not a numeric id.
        /// </summary>
        private readonly string _Channel;
        public readonly string Title;
        public readonly string NotificationText;
        public readonly string SettingsText;
        public readonly string SmallIcon;
        public readonly string AndroidLargeIcon;
        public readonly string AndroidLargeIconB7;
        public readonly string IosIcon;
        public readonly string Sound;
        public readonly bool DontDisplayInSettings;
        public readonly int InactiveDuration;
        public enum BasePartE
        {
            Center,
            Workshop,
            Lab,
            HQ,
            Hangar,
            /// <summary>
            /// Fallback passed to ParseEnum for the basePart field.
            /// </summary>
            None = Int32.MaxValue,
        }
        public readonly BasePartE BasePart;
        public readonly int Order;

        public PushNotifications(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            Type = JsonUtils.ParseEnum<TypeE>(data, "type", TypeE.None);
            get.Get(out _Channel, "channel", string.Empty);
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
            NotificationText = get.GetString("notificationText", string.Empty).Replace("\\n", "\n");
            SettingsText = get.GetString("settingsText", string.Empty).Replace("\\n", "\n");
            SmallIcon = get.GetString("smallIcon", string.Empty).Replace("\\n", "\n");
            AndroidLargeIcon = get.GetString("androidLargeIcon", string.Empty).Replace("\\n", "\n");
            // The JSON key androidLargeIcon_b7 maps to this separate field.
            AndroidLargeIconB7 = get.GetString("androidLargeIcon_b7", string.Empty).Replace("\\n", "\n");
            IosIcon = get.GetString("iosIcon", string.Empty).Replace("\\n", "\n");
            Sound = get.GetString("sound", string.Empty).Replace("\\n", "\n");
            get.Get(out DontDisplayInSettings, "dontDisplayInSettings", false);
            get.Get(out InactiveDuration, "inactiveDuration", 0);
            BasePart = JsonUtils.ParseEnum<BasePartE>(data, "basePart", BasePartE.None);
            get.Get(out Order, "order", 0);
        }

        public PushChannels Channel
        {
            get
            {
                // Scans all channels on each read and returns the first whose ChannelId equals the
                // stored code, or null if none does.
                foreach (KeyValuePair<int, PushChannels> item in Storage.PushChannels)
                {
                    if (item.Value.ChannelId == this._Channel)
                        return item.Value;
                }
                return null;
            }
        }
    }
}
