/*
 * Builds one item-class record from a parsed JSON map: id, letter, picture, level cap, a DPS
 * range, sort order, a list of Money costs from armorGeneratePrice, and a nested type map. The
 * type map splits into weapon, armor and companion entries. Each is parsed into a GradeStruct with
 * its own multipliers, evolution requirements and list of PriceStep upgrade costs. The same
 * Storage is passed down to every nested object.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class WeaponsClass : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Letter;
        public readonly string Picture;
        public readonly int LevelMax;
        /// <summary>
        /// DPS bounds are stored as read. No ordering between DpsMin and DpsMax is enforced here.
        /// </summary>
        public readonly float DpsMin;
        public readonly float DpsMax;
        public List<Money> ArmorGeneratePrice;
        public readonly int Order;
        public readonly TypeStruct Type;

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
            ArmorGeneratePrice = InitArrayArmorGeneratePrice(storage, JsonUtils.GetList<object>(data, "armorGeneratePrice"));
            values.Get(out Order, "order", Order);
            Type = new TypeStruct(storage, GetHash(data, "type"));
        }

        /// <summary>
        /// Each element is cast with as, so a non-map element reaches the Money constructor as
        /// null. Source order is kept.
        /// </summary>
        private List<Money> InitArrayArmorGeneratePrice(Storage storage, List<object> data)
        {
            var rec = new List<Money>();
            foreach (var elem in data)
                rec.Add(new Money(storage, elem as Dictionary<string, object>));
            return rec;
        }

        /// <summary>
        /// What this class means for each kind of item that can have it.
        /// </summary>
        public class TypeStruct : ContentEntity
        {
            public Storage Storage;
            public readonly GradeStruct Weapon;
            public readonly GradeStruct Armor;
            public readonly GradeStruct Companion;

            public TypeStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // Each of the three item kinds reads its own sub-map under the same GradeStruct
                // layout.
                Weapon = new GradeStruct(storage, GetHash(data, "weapon"));
                Armor = new GradeStruct(storage, GetHash(data, "armor"));
                Companion = new GradeStruct(storage, GetHash(data, "companion"));
            }
        }

        /// <summary>
        /// Stat multipliers at the first and the last level of the class, and what evolving into
        /// it takes.
        /// </summary>
        public class GradeStruct : ContentEntity
        {
            public Storage Storage;
            public readonly float DamageMultStart;
            public readonly float DamageMultFull;
            public readonly float HpMultStart;
            public readonly float HpMultFull;
            public readonly int EvolutionScientificLevel;
            public readonly int EvolutionpiecesCnt;
            public readonly int PiecesCnt;
            public List<PriceStep> UpgradeCosts;

            public GradeStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);
                values.Get(out DamageMultStart, "damageMultStart", DamageMultStart);
                values.Get(out DamageMultFull, "damageMultFull", DamageMultFull);
                values.Get(out HpMultStart, "hpMultStart", HpMultStart);
                values.Get(out HpMultFull, "hpMultFull", HpMultFull);
                values.Get(out EvolutionScientificLevel, "evolutionScientificLevel", EvolutionScientificLevel);
                // The key is spelled evolutionpiecesCnt with a lower-case p, and the field name
                // follows it. Data that spells the key differently would not be read by this line.
                values.Get(out EvolutionpiecesCnt, "evolutionpiecesCnt", EvolutionpiecesCnt);
                values.Get(out PiecesCnt, "piecesCnt", PiecesCnt);
                // The list is built inline rather than through a helper, with the same as-cast, so
                // a non-map element becomes a null argument to PriceStep.
                UpgradeCosts = new List<PriceStep>();
                foreach (var elem in JsonUtils.GetList<object>(data, "upgradeCosts"))
                    UpgradeCosts.Add(new PriceStep(storage, elem as Dictionary<string, object>));
            }
        }
    }
}
