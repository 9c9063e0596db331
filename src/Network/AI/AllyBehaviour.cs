/*
 * Picks an opponent for an ally bot by following the human player of its group. That player's
 * living target is preferred, otherwise the cached opponent is kept while valid, otherwise a
 * random valid player is chosen. Validity comes from the shared IsOpponentValid extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network.Client;
using Random=UnityEngine.Random;

namespace Network.AI
{
	public class AllyBehaviour : IBehaviour
	{
		private Player _opponent;

		public AllyBehaviour()
		{
		}

		public bool HasOpponent(Bot bot)
		{
			return _opponent != null && IsValidOppenent(bot, _opponent);
		}

		public Player GetOpponent(Bot bot, Predicate<Player> isValid = null)
		{
			var gamePlayersList = bot.CurrentGame.Players;
			var playerOfSameGroup = gamePlayersList.Find(player => { return player.Group == bot.Group && player.Type == Player.PlayerType.Player; });

			// While the group's human player is dead the ally drops its opponent and returns null
			// without searching.
			if (playerOfSameGroup != null && !playerOfSameGroup.Alive)
			{
				_opponent = null;
			}
			else
			{
				var tgtPlayer = playerOfSameGroup != null ? playerOfSameGroup.TargetPlayer : null;

				// A dead or missing player target leaves the cached opponent in place.
				_opponent = tgtPlayer != null && tgtPlayer.Alive ? tgtPlayer : _opponent;

				if ((_opponent != null) && IsValidOppenent(bot, _opponent))
				{
					return _opponent;
				}

				var validOppenents = GetOpponents(bot, isValid);

				if (validOppenents.Count > 0)
				{
					// Shuffle then First picks one valid opponent at random.
					_opponent = validOppenents.Shuffle().First();
				}
				else
				{
					_opponent = null;
				}
			}

			return _opponent;
		}

		public void SetOpponent(Bot bot, Player opponent)
		{
			if (IsValidOppenent(bot, opponent))
			{
				_opponent = opponent;
			}
		}

		public List<Player> GetOpponents(Bot bot, Predicate<Player> isValid = null)
		{
			var gamePlayersList = bot.CurrentGame.Players;
			return gamePlayersList.FindAll(player => { return IsValidOppenent(bot, player) && (isValid == null || isValid(player)); });
		}

		private bool IsValidOppenent(Bot bot, Player player)
		{
			return this.IsOpponentValid(bot, player);
		}

		public void ResetOpponent()
		{
			_opponent = null;
		}
	}
}
