/*
 * Keeps the largest bot damage bonuses in SortedBuffs, highest first, together with the bot id and
 * the mech flag that came with each.
 */
using System;
using Network.AI;

namespace Network
{
    public class GroupDamageBonus
    {
        public struct DamageBonus : IComparable<DamageBonus>
        {
            public float DamageIncrementPercent;
            public string BufferPlayerId;
            public bool AffectMechs { get; set; }

            /// <summary>
            /// Orders by percent only, ascending.
            /// </summary>
            public int CompareTo(DamageBonus other)
            {
                return DamageIncrementPercent.CompareTo(other.DamageIncrementPercent);
            }

            public void Clear()
            {
                DamageIncrementPercent = 0;
                BufferPlayerId = null;
            }
        }

        /// <summary>
        /// Slot 0 holds the highest bonus. Empty slots read as 0 percent, so any positive bonus can
        /// fill them.
        /// </summary>
        public DamageBonus[] SortedBuffs = new DamageBonus[2];

        /// <summary>
        /// A bonus not above a slot moves on to the next slot. A bonus above it first copies that
        /// slot into the later slot, a struct copy that keeps the old values, and then overwrites
        /// it. With [10, 5], a bonus of 7 gives [10, 7] and a bonus of 12 gives [12, 10].
        /// </summary>
        public void AddBonus(Bot bot)
        {
            for (int i = 0; i < SortedBuffs.Length; i++)
            {
                if (bot.DamageBonus <= SortedBuffs[i].DamageIncrementPercent)
                {
                    continue;
                }

                for (int j = i + 1; j < SortedBuffs.Length; j++)
                {
                    SortedBuffs[j] = SortedBuffs[i];
                }

                SortedBuffs[i].BufferPlayerId = bot.Id;
                SortedBuffs[i].DamageIncrementPercent = bot.DamageBonus;
                SortedBuffs[i].AffectMechs = bot.AffectMechs;

                break;
            }
        }

        public void Clear()
        {
            for (int i = 0; i < SortedBuffs.Length; ++i)
            {
                SortedBuffs[i].Clear();
            }
        }
    }
}
