/*
 * Describes a psi capsule tied to a unit, with a sequence of levels read from server JSON. Each
 * level carries a kill count, a price list and a table mapping skill codes to values. The unit and
 * the skills are stored as an id and codes, and are resolved against Storage only when read.
 * Skills is produced lazily, each time it is enumerated.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PsiCapsule : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        /// <summary>
        /// Raw unit id, resolved by the Unit property through GetFrom on every read.
        /// </summary>
        private readonly int _Unit;
        public List<LevelsItem> Levels;
        public readonly int Order;

        public PsiCapsule(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            get.Get(out _Unit, "unit", 0);
            // Levels keep their JSON array order, one LevelsItem per entry.
            Levels = InitArrayLevels(storage, JsonUtils.GetList<object>(data, "levels"));
            get.Get(out Order, "order", 0);
        }

        public Units Unit
        {
            get { return GetFrom(Storage.Units, _Unit, "Unit"); }
        }

        #region Arrays Init

        private List<LevelsItem> InitArrayLevels(Storage storage, List<object> data)
        {
            var list = new List<LevelsItem>();

            foreach (object anonymousData in data)
                list.Add(new LevelsItem(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        #endregion
        public class LevelsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int Kills;
            public List<Money> Price;
            /// <summary>
            /// Maps each skill code to its value as given in the skills object; Skills turns the
            /// codes into Skill records.
            /// </summary>
            private Dictionary<string, float> _Skills = new Dictionary<string, float>();

            public LevelsItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                get.Get(out Kills, "kills", 0);
                foreach (var item in ContentEntity.GetHash(data, "skills"))
                {
                    // Dictionary.Add throws on a duplicate key, so two keys that cast to the same
                    // string would make construction fail.
                    _Skills.Add(JsonUtils.CastToString(item.Key), JsonUtils.CastToFloat(item.Value));
                }
                Price = InitArrayPrice(storage, JsonUtils.GetList<object>(data, "price"));
            }
            /// <summary>
            /// An iterator: each enumeration walks _Skills in order and pairs each value with the
            /// result of FirstOrDefaultValue, the first Skill whose Code equals the stored key.
            /// </summary>
            public IEnumerable<KeyValuePair<Skill, float>> Skills { get
                {
                foreach (var item in _Skills)
                {
                    yield return new KeyValuePair<Skill,float>(
                        Utils.FirstOrDefaultValue(Storage.Skills, x => x.Code == item.Key),
                    item.Value
                    );
                    }
                } }

            #region Arrays Init

            /// <summary>
            /// One Money per price entry, in JSON order.
            /// </summary>
            private List<Money> InitArrayPrice(Storage storage, List<object> data)
            {
                var list = new List<Money>();

                foreach (object anonymousData in data)
                    list.Add(new Money(storage, anonymousData as Dictionary<string, object>));

                return list;
            }

            #endregion
        }
    }
}
