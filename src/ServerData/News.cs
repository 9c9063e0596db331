/*
 * Builds one news post from a server dictionary: texts, image, link, attached bonuses, audience
 * restrictions, a display window given as two Unix times, ordering and display flags. String
 * fields have escaped newline sequences replaced by real ones, and the list fields are built
 * element by element in source order. The audio clip is kept as a code and resolved against
 * Storage.Audiofiles on each read.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class News : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public readonly string Text;

        public readonly string Image;

        public readonly string Link;

        public List<Bonus> Bonus;

        public List<RestrictionType> Restrictions;

        public readonly DateTime DateStart;

        public readonly DateTime DateEnd;

        public readonly int Order;

        public readonly bool DeleteAfterReading;

        public readonly bool HideExpirationDate;

        private readonly string _AudioUrl;

        public readonly bool IsStatic;

        public readonly ShowOnLaunchE ShowOnLaunch;

        /// <summary>
        /// Whether the post opens by itself when the game starts.
        /// </summary>
        public enum ShowOnLaunchE
        {
            None,
            Once,
            Always
        }

        public News(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            GetValues jsonData = new GetValues(null,  data);
            jsonData.Get(out Id,                    "id", default(int));
            // The two characters backslash and n become real newlines in title, text, image and
            // link.
            Title =         Convert.ToString        (jsonData.GetString       ("title",            string.Empty)).Replace("\\n", "\n");
            Text =         Convert.ToString        (jsonData.GetString       ("text",            string.Empty)).Replace("\\n", "\n");
            Image =         Convert.ToString        (jsonData.GetString       ("image",            string.Empty)).Replace("\\n", "\n");
            Link =         Convert.ToString        (jsonData.GetString       ("link",            string.Empty)).Replace("\\n", "\n");
            Bonus =                                InitArrayBonus(storage,      JsonUtils.GetList<object>(data, "bonus"));
            Restrictions =                                InitArrayRestrictions(storage,      JsonUtils.GetList<object>(data, "restrictions"));
            // A missing date key is read as 0 and passed to Utils.CreateFromUnixTime like any
            // other value, so both dates are always set.
            DateStart = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("date_start", data, 0));
            DateEnd = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("date_end", data, 0));
            jsonData.Get(out Order,      "order", default(int));
            jsonData.Get(out DeleteAfterReading,      "deleteAfterReading", default(bool));
            jsonData.Get(out HideExpirationDate,      "hideExpirationDate", default(bool));
            // Holds an audio file code, not a URL; the AudioUrl property resolves it.
            jsonData.Get(out _AudioUrl,               "audioUrl", string.Empty);
            jsonData.Get(out IsStatic,                "isStatic", default(bool));
            // None is the fallback given to ParseEnum.
            ShowOnLaunch = JsonUtils.ParseEnum(data, "showOnLaunch", ShowOnLaunchE.None);
        }

        /// <summary>
        /// Scans Storage.Audiofiles on every read and returns the first entry whose Code equals the
        /// stored code, or null when none does.
        /// </summary>
        public Audiofiles AudioUrl
        {
            get
            {
                foreach (var audiofiles in Storage.Audiofiles)
                {
                    if (audiofiles.Value.Code == _AudioUrl)
                        return audiofiles.Value;
                }
                return null;
            }
        }
        /// <summary>
        /// An element that is not a dictionary is cast with as and reaches the Bonus constructor as
        /// null.
        /// </summary>
        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            List<Bonus> array = new List<Bonus>();
            foreach (object obj in data)
            {
                Dictionary<string, object> dict = obj as Dictionary<string, object>;
                array.Add(new Bonus(storage, dict));
            }
            return array;
        }
        /// <summary>
        /// Same element handling as InitArrayBonus, producing RestrictionType entries.
        /// </summary>
        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            List<RestrictionType> array = new List<RestrictionType>();
            foreach (object obj in data)
            {
                Dictionary<string, object> dict = obj as Dictionary<string, object>;
                array.Add(new RestrictionType(storage, dict));
            }
            return array;
        }
    }
}
