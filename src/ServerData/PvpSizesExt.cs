/*
 * Picks PvP fight settings and bot stat multipliers from rating bands. GetPvpFight returns the
 * fight of the first rank band that contains the rating. The two multiplier methods use
 * GetModifier to find the band and GetModifierAmount to place the rating within it, then lerp
 * between the band's Min and Max.
 */
using Assets.Scripts.Common;
using UnityEngine;
using System.Linq;

namespace ServerData
{
    public static class PvpSizesExt
    {
        public static PvpFight GetPvpFight(this PvpSizes sizes, int rating)
        {
            foreach (var terrorPair in sizes.TerrorsByRanks)
            {
                if (rating.InRange(terrorPair.Rank.Min, terrorPair.Rank.Max))
                {
                    return terrorPair.Terror;
                }
            }
            // A rating outside every band falls back to the first entry.
            return sizes.TerrorsByRanks.First().Terror;
        }

        public static float GetBotHpMultiplier(this PvpSizes sizes, int rating)
        {
            var modifier = GetModifier(sizes, rating);
            if (modifier == null)
            {
                // With no matching band, bots stay unscaled at 1.
                return 1;
            }
            var hpModifier = modifier.Hp;
            return Mathf.Lerp(hpModifier.Min, hpModifier.Max, GetModifierAmount(modifier, rating));
        }

        public static float GetBotDamageMultiplier(this PvpSizes sizes, int rating)
        {
            var modifier = GetModifier(sizes, rating);
            if (modifier == null)
            {
                return 1;
            }
            var damageModifier = modifier.Damage;
            return Mathf.Lerp(damageModifier.Min, damageModifier.Max, GetModifierAmount(modifier, rating));
        }

        static PvpSizes.ModifierInfo GetModifier(PvpSizes sizes, int rating)
        {
            return sizes.Modifiers.Find(item => rating.InRange(item.Ranks.Min, item.Ranks.Max));
        }

        static float GetModifierAmount(PvpSizes.ModifierInfo modifierInfo, int rating)
        {
            // Both distances are floored at 1, so a rating at the band's lower edge gives a small
            // positive amount, not 0. Example: band 100 to 300 and rating 200 give 100 / 200 =
            // 0.5, so a multiplier from 1 to 2 becomes 1.5.
            float deltaRankUser = Mathf.Max(1, rating - modifierInfo.Ranks.Min);
            float deltaRankModifier = Mathf.Max(1, modifierInfo.Ranks.Max - modifierInfo.Ranks.Min);
            return deltaRankUser / deltaRankModifier;
        }
    }
}
