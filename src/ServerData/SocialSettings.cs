/*
 * Holds social settings read from JSON: a level number, three URL strings and an avatar id. The
 * URLs are not ids. When a property is read, each URL is matched by equality against the Url of
 * every entry in Storage.Links. The avatar id goes through GetFrom, like the other references.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class SocialSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly int HiglilghtSettingsOnLevel;
        /// <summary>
        /// These strings must equal a Links entry's Url exactly, character for character, or the
        /// matching property returns null.
        /// </summary>
        private readonly string _FbUrl;
        private readonly string _VkUrl;
        private readonly string _SiteUrl;
        private readonly int _ConflictUserAvatar;

        public SocialSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            get.Get(out HiglilghtSettingsOnLevel, "higlilghtSettingsOnLevel", 0);
            get.Get(out _FbUrl, "fbUrl", string.Empty);
            get.Get(out _VkUrl, "vkUrl", string.Empty);
            get.Get(out _SiteUrl, "siteUrl", string.Empty);
            get.Get(out _ConflictUserAvatar, "conflictUserAvatar", 0);
        }

        public Links FbUrl
        {
            get
            {
                // This returns the first Links entry whose Url matches. If several entries share a
                // URL, the ones after the first are never returned.
                foreach (var entry in Storage.Links)
                {
                    if (entry.Value.Url == _FbUrl)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public Links VkUrl
        {
            get
            {
                foreach (var entry in Storage.Links)
                {
                    if (entry.Value.Url == _VkUrl)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public Links SiteUrl
        {
            get
            {
                foreach (var entry in Storage.Links)
                {
                    if (entry.Value.Url == _SiteUrl)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Resolved by id through the Avatars table, unlike the URL properties above.
        /// </summary>
        public Avatars ConflictUserAvatar => GetFrom(Storage.Avatars, _ConflictUserAvatar, "ConflictUserAvatar");
    }
}
