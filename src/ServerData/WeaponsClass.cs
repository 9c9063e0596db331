using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    /// <summary>
    /// Weapon class with a DPS range, a maximum level and a display order taken from the "order"
    /// key.
    /// </summary>
    public class WeaponsClass : ContentEntity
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

        public WeaponsClass(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", Id);
            Letter = values.GetString("letter", string.Empty).Replace("\\n", "\n");
            Picture = values.GetString("picture", string.Empty).Replace("\\n", "\n");
            values.Get(out LevelMax, "levelMax", LevelMax);
            values.Get(out DpsMin, "dpsMin", DpsMin);
            values.Get(out DpsMax, "dpsMax", DpsMax);
            // Price entries keep their server order; each one is built as a Money from its own
            // dictionary.
            ArmorGeneratePrice = InitArrayArmorGeneratePrice(storage, JsonUtils.GetList<object>(data, "armorGeneratePrice"));
            values.Get(out Order, "order", Order);
        }

        private List<Money> InitArrayArmorGeneratePrice(Storage storage, List<object> data)
        {
            var rec = new List<Money>();
            foreach (var elem in data)
                rec.Add(new Money(storage, elem as Dictionary<string, object>));
            return rec;
        }
    }
}
