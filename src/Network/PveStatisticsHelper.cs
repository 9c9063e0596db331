/*
 * Sums per-player TotalDamage statistics for the Blue group, either for the whole group or for
 * everyone except a given player. It also looks up the first Blue player other than a given id.
 */
using System;
namespace Network {
    public static class PveStatisticsHelper {
        public static int GetTotalDamage(Game game) {
            return GetTotalDamage(game, IsPlayerSide);
        }

        public static int GetPveCompanionDamage(Game game, string playerId) {
            Predicate<Client.Player> filter = player => player.Group == Groups.Blue && player.Id != playerId;
            return GetTotalDamage(game, filter);
        }

        public static Client.Player GetPveCompanion(Game game, string playerId) {
            return game.Players.Find(player => player.Group == Groups.Blue && player.Id != playerId);
        }
        
        private static bool IsPlayerSide(Client.Player player) {
            return player.Group == Groups.Blue;
        }

        /// <summary>
        /// Adds float damage of matching players and rounds once at the end, e.g. 10.4 + 5.3 = 15.7
        /// gives 16. No matching player gives 0.
        /// </summary>
        private static int GetTotalDamage(Game game, Predicate<Client.Player> shouldCalculate) {
            var damage = 0f;
            foreach (var player in game.Players) {
                if (shouldCalculate(player)) {
                    damage += player.GetStatistics().TotalDamage;
                }
            }
            return (int) UnityEngine.Mathf.Round(damage);
        }
    }
}
