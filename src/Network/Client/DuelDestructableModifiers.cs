/*
 * Derives barrel health, cover health and barrel damage for duels from the average full health of
 * the players. Each value is a modifier from the duel schedule times that average, rounded down.
 */
using ServerData;
using System.Collections.Generic;
using UnityEngine;

namespace Network.Client
{
    public static class DuelDestructableModifiers
    {
        private static float GetAverageHealth(List<Player> players)
        {
            // The health sum is an integer, and it is converted to float only in the division.
            var sum = 0;
            var count = players.Count;
            for(int i = 0; i < count; i++)
            {
                sum += players[i].FullHealth;
            }

            // An empty list divides 0 by 0 here, which gives NaN.
            return sum / (float)count;
        }

        public static int GetModifiedBarrelHealth(List<Player> players)
        {
            return GetModifiedValue(players, Storage.GetStorage().DuelSchedule.BarrelHpModifier);
        }

        public static int GetModifiedCoverHealth(List<Player> players)
        {
            return GetModifiedValue(players, Storage.GetStorage().DuelSchedule.CoverHpModifier);
        }

        public static int GetModifiedBarrelDamage(List<Player> players)
        {
            return GetModifiedValue(players, Storage.GetStorage().DuelSchedule.BarrelDamageModifier);
        }

        private static int GetModifiedValue(List<Player> players, float modifier)
        {
            // For example, an average health of 1000 with a modifier of 0.3 gives 300.
            return Mathf.FloorToInt(modifier * GetAverageHealth(players));
        }
    }
}
