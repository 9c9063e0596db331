/*
 * Parses a server bonus log into a list of typed BonusLogItem entries and merges logs together.
 * Each dictionary value that is a CMixArray is one bonus record. AddItem dispatches on the
 * record's "choice" string to the matching entry class, passing the shared Storage and a
 * multiplier that scales amounts. TryCreateUnitedBonusLog folds one log into another: existing
 * entries absorb matching ones through TryUnite, and the rest are appended.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;
    using System.Linq;

    using AmfData;

    using Assets.Scripts.Common;

    using ServerData;

    public class BonusLogInfo
    {
        private const string BONUS_TYPE_ITEM = "item";

        private const string BONUS_TYPE_SKILL = "skill";

        private const string BONUS_TYPE_SKILL_RANDOM = "skillRandom";

        private const string BONUS_TYPE_MONEY = "money";

        private const string BONUS_TYPE_MONEY_RANGE = "moneyRandom";

        private const string BONUS_TYPE_AVATAR = "avatar";

        private const string BONUS_TYPE_TECHNOLOGY = "technology";

        private const string BONUS_TYPE_HELICOPTER = "helicopterBonus";

        /// <summary>
        /// The initializer runs for every constructor. The list constructor then replaces it with
        /// the caller's list, so that list object itself is used and later additions go into it.
        /// </summary>
        public readonly List<BonusLogItem> Items = new List<BonusLogItem>();

        /// <summary>
        /// How many of the first items were granted by premium.
        /// </summary>
        public int PremiumUsedCount { get; set; }

        public BonusLogInfo()
        {
        }

        public BonusLogInfo(List<BonusLogItem> items)
        {
            Items = items;
        }

        /// <summary>
        /// Keys are ignored and only the values matter. Any value that is not a CMixArray is
        /// skipped without error.
        /// </summary>
        public BonusLogInfo(Dictionary<string, object> data, float modificator = 1)
        {
            foreach (var kvp in data)
            {
                var mixArray = kvp.Value as CMixArray;
                if (mixArray == null)
                {
                    continue;
                }

                AddItem(mixArray.Dynamic, modificator);
            }
        }

        /// <summary>
        /// Returns null both when the key is absent and when its value is not a CMixArray, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        public static BonusLogInfo TryGetBonusLogInfo(string dataKey, Dictionary<string, object> dataObj, float modificator = 1)
        {
            if (!dataObj.ContainsKey(dataKey))
            {
                return null;
            }

            if (!(dataObj[dataKey] is CMixArray csharpArray))
            {
                return null;
            }

            return new BonusLogInfo(csharpArray.Dynamic, modificator);
        }

        /// <summary>
        /// Mutates and returns destination. When source is null, destination is returned as is;
        /// otherwise destination must be non-null.
        /// </summary>
        public static BonusLogInfo TryCreateUnitedBonusLog(BonusLogInfo destination, BonusLogInfo source)
        {
            if (source == null)
            {
                return destination;
            }

            foreach (var sourceItem in source.Items)
            {
                // Any stops at the first entry whose TryUnite returns true, so a source item
                // merges into at most one entry. For example, if destination holds money type A
                // with 100 and source holds A with 50, destination ends with A at 150 and nothing
                // is appended.
                if (destination.Items.Any(item => item.TryUnite(sourceItem)))
                {
                    continue;
                }

                destination.Items.Add(sourceItem);
            }

            return destination;
        }

        public BonusLogInfo AddItem(Dictionary<string, object> dict, float modificator = 1)
        {
            var storage = Storage.GetStorage();
            // Records the size before the switch so the check below can tell whether this call
            // added an entry.
            var count = Items.Count;
            // The dictionary indexer throws when "choice" is absent, while an unrecognised choice
            // string adds nothing.
            switch (dict["choice"] as string)
            {
                case BONUS_TYPE_ITEM:
                    {
                        Items.Add(new BonusItemInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_SKILL:
                // Fixed and random skill bonuses are parsed alike; the random value arrives
                // already chosen in the same fields.
                case BONUS_TYPE_SKILL_RANDOM:
                    {
                        Items.Add(new BonusSkillInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_MONEY:
                    {
                        Items.Add(new BonusMoneyInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_MONEY_RANGE:
                    {
                        Items.Add(new BonusMoneyInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_TECHNOLOGY:
                    {
                        Items.Add(new BonusTechnologyInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_AVATAR:
                    {
                        Items.Add(new BonusAvatarInfo(dict, storage, modificator));
                        break;
                    }

                case BONUS_TYPE_HELICOPTER:
                    {
                        Items.Add(new BonusHelicopterInfo(dict, storage, modificator));
                        break;
                    }
            }

            // Only an entry added by this call gets the "isExclusive" flag, which defaults to
            // false.
            if (Items.Count > count)
            {
                Items[count].IsExclusive = JsonUtils.JsonGetBool("isExclusive", dict, false);
            }

            // Returns this so calls can be chained.
            return this;
        }
    }
}
