/*
 * Builds one terror-type record from a parsed JSON map. Scalar fields are read through a
 * JsonUtils.GetValues wrapper, and list fields are turned element by element into Bonus or
 * ModifierInfo objects. Nested maps become PsiEnemiesLimit and ModifierInfo sub-records, each
 * holding the same Storage. Reward money codes are kept as integers and are matched against
 * Storage.MoneyTypes only when Rewards is enumerated, so Storage must hold its money types by
 * then.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class TerrorType : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly int Complexity;
        public readonly int Group;
        public List<Bonus> BonusWin;
        /// <summary>
        /// Reward amounts keyed by integer money code, exposed only through Rewards, which pairs
        /// each code with its MoneyType.
        /// </summary>
        private readonly Dictionary<int, int> _Rewards = new Dictionary<int, int>();
        public List<Bonus> BonusWinAlly;
        public readonly PsiEnemiesLimit PsiPotential;
        public List<ModifierInfo> Modifiers;
        public readonly bool AssaultAvailable;
        public readonly bool LongSearchTime;

        public IEnumerable<KeyValuePair<MoneyType, int>> Rewards
        {
            get
            {
                // This is an iterator, so every enumeration searches Storage.MoneyTypes again for
                // an entry whose Code equals the key, and a changed Storage shows up on the next
                // pass. For _Rewards {3: 150} it yields (the MoneyType with Code 3, 150).
                foreach (var item in _Rewards)
                    yield return new KeyValuePair<MoneyType, int>(Utils.FirstOrDefaultValue(Storage.MoneyTypes, x => x.Code == item.Key), item.Value);
            }
        }

        public TerrorType(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            // The fallback given to each Get is the field itself, which before assignment still
            // holds its zero value (0 or false).
            values.Get(out Id, "id", Id);
            // Turns each literal two-character backslash-n sequence in the data into a real
            // newline, so text written as A\nB becomes two lines.
            Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
            values.Get(out Complexity, "complexity", Complexity);
            values.Get(out Group, "group", Group);
            BonusWin = InitArrayBonusWin(storage, JsonUtils.GetList<object>(data, "bonusWin"));
            // JSON object keys arrive as strings, so each key and amount is converted to int.
            // Dictionary.Add throws ArgumentException if two keys convert to the same integer.
            foreach (var item in GetHash(data, "rewards"))
                _Rewards.Add(JsonUtils.CastToInt(item.Key), JsonUtils.CastToInt(item.Value));
            BonusWinAlly = InitArrayBonusWinAlly(storage, JsonUtils.GetList<object>(data, "bonusWinAlly"));
            PsiPotential = new PsiEnemiesLimit(storage, GetHash(data, "psiPotential"));
            Modifiers = InitArrayModifiers(storage, JsonUtils.GetList<object>(data, "modifiers"));
            values.Get(out AssaultAvailable, "assaultAvailable", AssaultAvailable);
            values.Get(out LongSearchTime, "longSearchTime", LongSearchTime);
        }

        /// <summary>
        /// Each element is cast with as, so an element that is not a string-keyed map reaches the
        /// Bonus constructor as null. Source order is kept.
        /// </summary>
        private List<Bonus> InitArrayBonusWin(Storage storage, List<object> data)
        {
            var rec = new List<Bonus>();
            foreach (var elem in data)
                rec.Add(new Bonus(storage, elem as Dictionary<string, object>));
            return rec;
        }
        /// <summary>
        /// Same conversion as InitArrayBonusWin, applied to the ally list.
        /// </summary>
        private List<Bonus> InitArrayBonusWinAlly(Storage storage, List<object> data)
        {
            var rec = new List<Bonus>();
            foreach (var elem in data)
                rec.Add(new Bonus(storage, elem as Dictionary<string, object>));
            return rec;
        }
        /// <summary>
        /// Same per-element as-cast pattern, producing one ModifierInfo per entry of the modifiers
        /// array.
        /// </summary>
        private List<ModifierInfo> InitArrayModifiers(Storage storage, List<object> data)
        {
            var rec = new List<ModifierInfo>();
            foreach (var elem in data)
                rec.Add(new ModifierInfo(storage, elem as Dictionary<string, object>));
            return rec;
        }

        /// <summary>
        /// Lower and upper bounds read from the psiPotential map. Nothing here checks that Min is
        /// not above Max.
        /// </summary>
        public class PsiEnemiesLimit : ContentEntity
        {
            public Storage Storage;

            public readonly int Min;
            public readonly int Max;

            public PsiEnemiesLimit(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);
                values.Get(out Min, "min", Min);
                values.Get(out Max, "max", Max);
            }
        }

        /// <summary>
        /// One modifier entry with three min/max float ranges, for levels, hp and damage, each read
        /// from its own nested map.
        /// </summary>
        public class ModifierInfo : ContentEntity
        {
            public Storage Storage;

            public readonly LevelValues Levels;
            public readonly HpModifiers Hp;
            public readonly DamageModifiers Damage;

            public ModifierInfo(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);
                Levels = new LevelValues(storage, GetHash(data, "levels"));
                Hp = new HpModifiers(storage, GetHash(data, "hp"));
                Damage = new DamageModifiers(storage, GetHash(data, "damage"));
            }

            public class LevelValues : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;
                public readonly float Max;

                public LevelValues(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);
                    values.Get(out Min, "min", Min);
                    values.Get(out Max, "max", Max);
                }
            }
            public class HpModifiers : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;
                public readonly float Max;

                public HpModifiers(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);
                    values.Get(out Min, "min", Min);
                    values.Get(out Max, "max", Max);
                }
            }
            public class DamageModifiers : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;
                public readonly float Max;

                public DamageModifiers(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);
                    values.Get(out Min, "min", Min);
                    values.Get(out Max, "max", Max);
                }
            }
        }
    }
}
