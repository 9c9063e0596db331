/*
 * Reads a weapon class record: its id, a letter, a picture, the maximum level, minimum and maximum
 * DPS, a list of armor generation prices and a sort order.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    public class WeaponsClassOld : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly string Letter;
        public readonly string Picture;
        public readonly int LevelMax;
        public readonly float DpsMin;
        public readonly float DpsMax;
        public List<Money> ArmorGeneratePrice;
        public readonly int Order;

        public WeaponsClassOld(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out Id, "id");

            // Missing strings become empty. Literal backslash-n sequences become real line breaks.
            Letter = values.GetString("letter", string.Empty).Replace("\\n", "\n");
            Picture = values.GetString("picture", string.Empty).Replace("\\n", "\n");

            values.Get(out LevelMax, "levelMax");
            values.Get(out DpsMin, "dpsMin");
            values.Get(out DpsMax, "dpsMax");
            // Each entry of the "armorGeneratePrice" list becomes a Money built with the same
            // Storage.
            ArmorGeneratePrice = InitArrayArmorGeneratePrice(storage, Assets.Scripts.Common.JsonUtils.GetList<Object>(data, "armorGeneratePrice"));

            values.Get(out Order, "order");

        }

        /// <summary>
        /// Each element is cast to a dictionary with "as", so an element of another type reaches
        /// Money as null. An empty list gives an empty result.
        /// </summary>
        List<Money> InitArrayArmorGeneratePrice(Storage storage, List<Object> data)
        {
            var res = new List<Money>();
            foreach (var e in data)
            {
                res.Add(new Money(storage, e as Dictionary<string, object>));
            }
            return res;
        }



    }
}
