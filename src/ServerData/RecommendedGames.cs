/*
 * Reads one recommended-game entry from a parsed dictionary: an id, a slot number and five text
 * fields, with string.Empty as the fallback given to GetString for each text field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class RecommendedGames : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly string Description;
        public readonly string Image;
        public readonly int Slot;
        public readonly string AndroidAppLink;
        public readonly string IosAppLink;

        #region ParserCtor
        public RecommendedGames(Storage storage, Dictionary<string,object> data)
        {
            this.Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out this.Id, "id", 0);
            // Replace turns each two-character backslash-n sequence into a real line break, so a
            // stored "Line one\nLine two" with a literal backslash displays on two lines. The same
            // step is applied to every string field, including the image and the links.
            this.Title = values.GetString("title", string.Empty).Replace(@"\n","\n");
            this.Description = values.GetString("description", string.Empty).Replace(@"\n","\n");
            this.Image = values.GetString("image", string.Empty).Replace(@"\n","\n");
            values.Get(out this.Slot, "slot", 0);
            this.AndroidAppLink = values.GetString("androidAppLink", string.Empty).Replace(@"\n","\n");
            this.IosAppLink = values.GetString("iosAppLink", string.Empty).Replace(@"\n","\n");
        }
        #endregion
    }
}
