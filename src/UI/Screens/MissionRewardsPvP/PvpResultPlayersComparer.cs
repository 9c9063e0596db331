/*
 * Orders PvP players by descending value, with players on the loser list ranked below everyone
 * else. When values tie, the owner comes first.
 */
using System;
using System.Collections.Generic;
using Network;

namespace UI.Screens.MissionRewardsPvP
{
	public class PvpResultPlayersComparer : IComparer<AcceptData.Player>
	{
		private readonly string _ownerId;
		private readonly Func<AcceptData.Player, int> _getPlayerScore;
		private List<string> _loosers;

		public PvpResultPlayersComparer(string ownerId, Func<AcceptData.Player, int> getPlayerScore, List<string> loosers)
		{
			_loosers = loosers;
			_ownerId = ownerId;
			_getPlayerScore = getPlayerScore;
		}

		public int Compare(AcceptData.Player first, AcceptData.Player second)
		{
			// Losers get int.MinValue, so they sort last whatever their value.
			var firstPlayerScore = _loosers.Contains(first.Id) ? int.MinValue : _getPlayerScore(first);
			var secondPlayerScore = _loosers.Contains(second.Id) ? int.MinValue : _getPlayerScore(second);

			// The arguments are reversed so that higher values come first.
			var result = secondPlayerScore.CompareTo(firstPlayerScore);

			if (result == 0)
			{
				if (first.Id == _ownerId)
				{
					return -1;
				}

				if (second.Id == _ownerId)
				{
					return 1;
				}
			}

			return result;
		}
	}
}
