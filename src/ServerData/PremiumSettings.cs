/*
 * Holds premium-tier settings parsed from server JSON: an offer icon path, skill bonuses, daily
 * bonus rewards and extra chest rewards. The constructor reads the id and icon, then turns three
 * JSON arrays into typed lists through private helpers, passing Storage to each element. The
 * nested types keep their references as raw ids or codes and resolve them against Storage when
 * their properties are read: chests by id through GetFrom, and skills and phrases by scanning for
 * a matching code.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PremiumSettings : ContentEntity
    {
        /// <summary>
        /// Content store passed to every nested element for later lookups.
        /// </summary>
        public Storage Storage;

        public readonly int Id;
        public readonly string PremimOfferIcon;
        public List<SkillsSkill> Skills;
        public List<Bonus> DailyBonus;
        public List<ChestBonusStruct> ChestBonus;

        public PremiumSettings(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            PremimOfferIcon = get.GetString("premimOfferIcon", string.Empty).Replace("\\n", "\n");
            Skills = InitArraySkills(storage, JsonUtils.GetList<object>(data, "skills"));
            DailyBonus = InitArrayDailyBonus(storage, JsonUtils.GetList<object>(data, "dailyBonus"));
            ChestBonus = InitArrayChestBonus(storage, JsonUtils.GetList<object>(data, "chestBonus"));
        }

        #region Arrays Init

        /// <summary>
        /// Keeps JSON order, one element per entry; entries that are not dictionaries reach the
        /// constructor as null through the as cast.
        /// </summary>
        private List<SkillsSkill> InitArraySkills(Storage storage, List<object> data)
        {
            var list = new List<SkillsSkill>();

            foreach (object anonymousData in data)
                list.Add(new SkillsSkill(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Daily bonuses use the same Bonus type as offer bonuses, built in array order.
        /// </summary>
        private List<Bonus> InitArrayDailyBonus(Storage storage, List<object> data)
        {
            var list = new List<Bonus>();

            foreach (object anonymousData in data)
                list.Add(new Bonus(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// One ChestBonusStruct per entry, pairing a chest id with a count.
        /// </summary>
        private List<ChestBonusStruct> InitArrayChestBonus(Storage storage, List<object> data)
        {
            var list = new List<ChestBonusStruct>();

            foreach (object anonymousData in data)
                list.Add(new ChestBonusStruct(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        #endregion
        /// <summary>
        /// Extra items a premium player gets from opening the chest.
        /// </summary>
        public class ChestBonusStruct : ContentEntity
        {
            public Storage Storage;
            /// <summary>
            /// Raw chest id; the ChestId property turns it into a Chests record.
            /// </summary>
            private readonly int _ChestId;
            public readonly int Count;

            public ChestBonusStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                get.Get(out _ChestId, "chestId", 0);
                get.Get(out Count, "count", 0);
            }

            public Chests ChestId
            {
                // Looked up through GetFrom on every read, so it reflects Storage at that moment.
                get { return GetFrom(Storage.Chests, _ChestId, "ChestId"); }
            }
        }

        public class SkillsSkill : ContentEntity
        {
            public Storage Storage;
            /// <summary>
            /// A skill code, not an id; it is matched against Skill.Code when Skill is read.
            /// </summary>
            private readonly string _Skill;
            public readonly int Value;
            /// <summary>
            /// A phrase code, matched against Phrases.Code when Phrase is read.
            /// </summary>
            private readonly string _Phrase;

            public SkillsSkill(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                get.Get(out _Skill, "skill", string.Empty);
                get.Get(out Value, "value", 0);
                get.Get(out _Phrase, "phrase", string.Empty);
            }
            public Skill Skill
            {
                get
                {
                    // Linear scan of Storage.Skills on each read; the first skill whose Code
                    // equals the stored code wins, and null is returned when none match.
                    foreach (KeyValuePair<int, Skill> item in Storage.Skills)
                    {
                        if (item.Value.Code == this._Skill)
                            return item.Value;
                    }
                    return null;
                }
            }
            public Phrases Phrase
            {
                get
                {
                    // Same scan over Storage.Phrases by Code; returns the first match or null.
                    foreach (KeyValuePair<int, Phrases> item in Storage.Phrases)
                    {
                        if (item.Value.Code == this._Phrase)
                            return item.Value;
                    }
                    return null;
                }
            }
        }
    }
}
