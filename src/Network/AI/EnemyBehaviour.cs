/*
 * Chooses opponents for bots. It keeps one cached opponent and filters the game's players into
 * valid candidates. When the cache is empty or the cached opponent is dead, it picks the candidate
 * with the fewest live opponents already attacking it, breaking ties by distance or at random. The
 * chosen opponent records this bot in its Opponents list, and later selections by other bots count
 * that list.
 */
using System;
using System.Collections.Generic;
using Network.Client;
using Assets.Scripts.Common;

namespace Network.AI
{
    public class EnemyBehaviour : IBehaviour
    {
        private Client.Player _opponent;

        public bool HasOpponent(Bot bot)
        {
            return _opponent != null;
        }

        public Client.Player GetOpponent(Bot bot, Predicate<Client.Player> isValid = null)
        {
            var botUnit = bot.CurrentUnit;
            // A new opponent is chosen only when there is no cached one or it has died; a living
            // cached opponent is returned as it is.
            if (_opponent == null || !_opponent.Alive)
            {
                if (botUnit != null)
                {
                    var opponents = GetOpponents(bot, isValid);
                    _opponent = opponents.FindMin(player =>
                    {
                        int tagetCount = 0;
                        Unit opponentUnit = player.CurrentUnit;
                        // The tie-breaker is the real distance when the unit prefers the nearest
                        // target, and otherwise a random value in [0, 1].
                        float distance = botUnit.SelectNearestTarget ? UnityEngine.Vector3.Distance(botUnit.transform.position, opponentUnit.transform.position) : UnityEngine.Random.value;
                        foreach (Client.Player opponent in player.Opponents)
                        {
                            if (opponent.Alive)
                                tagetCount++;
                        }
                        // Each live attacker adds 10000, so attacker load outweighs distance.
                        // Example: an opponent with no attackers at 50 m scores 50 and beats one
                        // with a single attacker at 2 m, which scores 10002.
                        return tagetCount * 10000 + distance;
                    });
                }
            }

            if (_opponent != null)
                _opponent.Opponents.AddUnique(bot);
            return _opponent;
        }

        public void SetOpponent(Bot bot, Client.Player opponent)
        {
            // An invalid choice is ignored and the current opponent stays.
            if (IsValidOpponent(bot, opponent))
            {
                _opponent = opponent;
            }
        }

        public List<Client.Player> GetOpponents(Bot bot, Predicate<Client.Player> isValid = null)
        {
            var players = bot.CurrentGame.Players;
            return players.FindAll(player => IsValidOpponent(bot, player) && (isValid == null || isValid(player)));
        }

        public void ResetOpponent()
        {
            _opponent = null;
        }

        private bool IsValidOpponent(Client.Player bot, Client.Player player)
        {
            // Players of the same group, dead players, players without a unit and immortal players
            // are never candidates.
            if (player.Group == bot.Group || !player.Alive || player.CurrentUnit == null || player.CurrentUnit.IsImmortal)
            {
                return false;
            }

            var isValid = true;

            // A red bot with a unit and AttackOnlyPlayer set accepts only human players.
            if (bot.Group == Groups.Red && bot.CurrentUnit != null && bot.AttackOnlyPlayer)
                isValid = player.Type == Client.Player.PlayerType.Player;

            // Blue bots are excluded unless the bot has AttackBots set.
            if (player.Type != Client.Player.PlayerType.Player && player.Group == Groups.Blue && !bot.AttackBots)
                isValid = false;

            return isValid;
        }

        public static bool IsTeammate(Client.Player player, Groups group, UnityEngine.Vector3 position, float Radius)
        {
            // A teammate is an active, living bot of the given group within Radius of the
            // position.
            return player is Bot && player.Group == group && ((Bot)player).IsActive && player.Alive && UnityEngine.Vector3.Distance(position, player.CurrentUnit.transform.position) <= Radius;
        }
    }
}
