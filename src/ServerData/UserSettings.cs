/*
 * Builds the player settings record from a parsed JSON map: level caps, name length bounds, two
 * push-related integers, a map from skill code to value, and a list of per-skill base values.
 * Skill codes are stored as strings. They are matched against Storage.Skills only when Skills or
 * SkillsParametersSkill.Skill is read, so results follow whatever Storage holds at that moment.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class UserSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly int MaxLevel;
        public readonly int MaxScientificLevel;
        /// <summary>
        /// Skill values keyed by skill code. A repeated code makes Dictionary.Add throw during
        /// construction.
        /// </summary>
        private readonly Dictionary<string, int> _Skills = new Dictionary<string, int>();
        public List<SkillsParametersSkill> SkillsParameters;
        public readonly string Name;
        public readonly int MinNameLength;
        public readonly int MaxNameLength;
        public readonly int DisablePushTo;
        public readonly int DisablePushFrom;

        public IEnumerable<KeyValuePair<Skill, int>> Skills
        {
            get
            {
                // Yields one pair per stored code, pairing it with the Storage.Skills entry whose
                // Code matches. The lookup runs again on every enumeration.
                foreach (var item in _Skills)
                    yield return new KeyValuePair<Skill, int>(Utils.FirstOrDefaultValue(Storage.Skills, x => x.Code == item.Key), item.Value);
            }
        }

        public UserSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", Id);
            values.Get(out MaxLevel, "maxLevel", MaxLevel);
            values.Get(out MaxScientificLevel, "maxScientificLevel", MaxScientificLevel);
            foreach (var item in GetHash(data, "skills"))
                _Skills.Add(JsonUtils.CastToString(item.Key), JsonUtils.CastToInt(item.Value));
            SkillsParameters = InitArraySkillsParameters(storage, JsonUtils.GetList<object>(data, "skillsParameters"));
            Name = values.GetString("name", string.Empty).Replace("\\n", "\n");
            values.Get(out MinNameLength, "minNameLength", MinNameLength);
            values.Get(out MaxNameLength, "maxNameLength", MaxNameLength);
            values.Get(out DisablePushTo, "disablePushTo", DisablePushTo);
            values.Get(out DisablePushFrom, "disablePushFrom", DisablePushFrom);
        }

        private List<SkillsParametersSkill> InitArraySkillsParameters(Storage storage, List<object> data)
        {
            var rec = new List<SkillsParametersSkill>();
            foreach (var elem in data)
                rec.Add(new SkillsParametersSkill(storage, elem as Dictionary<string, object>));
            return rec;
        }

        public class SkillsParametersSkill : ContentEntity
        {
            public Storage Storage;

            private readonly string _Skill;
            public readonly int BaseValue;

            public Skill Skill
            {
                get
                {
                    // Does a linear scan of Storage.Skills on every read and returns the first
                    // entry whose Code equals _Skill, or null when none matches.
                    foreach (var kvp in Storage.Skills)
                    {
                        if (kvp.Value.Code == _Skill)
                            return kvp.Value;
                    }
                    return null;
                }
            }

            public SkillsParametersSkill(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var values = new JsonUtils.GetValues(null, data);
                // Unlike the numeric fields, this fallback is given explicitly as an empty string
                // rather than the field's unassigned value.
                values.Get(out _Skill, "skill", string.Empty);
                values.Get(out BaseValue, "baseValue", BaseValue);
            }
        }
    }
}
