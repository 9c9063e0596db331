/*
 * Chooses and caches one opponent per bot behaviour. The cached opponent stays while it passes
 * AiBehaviour.IsOpponentValid, lies within the weapon's max distance and lies within half the
 * rotation range of the bot's slot facing. Otherwise GetOpponent selects anew: it first picks
 * among priority targets when the bot's chance roll passes, then favours the candidate with the
 * most other candidates nearby.
 */
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Aiming;
using Network.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Network.AI
{
	public class BotBehaviour : IBehaviour
	{
		private Player _opponent;
		private float? _nearDistance;
		private float? _rotationRange;
		/// <summary>
		/// Read from fight settings on first use and cached for the life of this instance.
		/// </summary>
		private float NearDistance
		{
			get
			{
				float? nearDistance = this._nearDistance;
				if (!nearDistance.HasValue)
				{
					this._nearDistance = ServerData.Storage.GetStorage().FightSettings.BotSearchEnemiesGroupRadius;
					return this._nearDistance.Value;
				}
				return nearDistance.GetValueOrDefault();
			}
		}
		private float RotationRange
		{
			get
			{
				float? rotationRange = this._rotationRange;
				if (!rotationRange.HasValue)
				{
					this._rotationRange = PlayerRotationRange.GetRange();
					return this._rotationRange.Value;
				}
				return rotationRange.GetValueOrDefault();
			}
		}
		public bool HasOpponent(Bot bot)
		{
			return this.IsValid(bot, this._opponent);
		}
		/// <summary>
		/// Re-selects only when the cached opponent fails validation, and returns null when no
		/// candidate passes.
		/// </summary>
		public Player GetOpponent(Bot bot, Predicate<Player> isValid = null)
		{
			if (this.HasOpponent(bot))
			{
				return this._opponent;
			}
			List<Player> opponents = this.GetOpponents(bot, isValid);
			List<Player> priorityOpponents = opponents.FindAll((Player player) => player.IsPriorityTarget);
			this._opponent = this.SelectOpponent(bot, (bot.CanSelectPriorityTarget() && priorityOpponents.Count > 0) ? priorityOpponents : opponents);
			return this._opponent;
		}
		public void SetOpponent(Bot bot, Player opponent)
		{
			if (!this.IsValid(bot, opponent))
			{
				return;
			}
			this._opponent = opponent;
		}
		public List<Player> GetOpponents(Bot bot, Predicate<Player> isValid = null)
		{
			List<Player> players = bot.CurrentGame.Players;
			return players.FindAll((Player player) => this.IsValid(bot, player) && (isValid == null || isValid(player)));
		}
		public void ResetOpponent()
		{
			this._opponent = null;
		}
		private bool IsValid(Bot bot, Player opponent)
		{
			return AiBehaviour.IsOpponentValid(this, bot, opponent) && this.InAimingRange(bot, opponent);
		}
		/// <summary>
		/// Counts the other candidates closer than NearDistance to each opponent. Because of &gt;=,
		/// ties go to the later opponent: if A and B both have 2 near, B wins. A single candidate
		/// scores 0 and is still chosen, and an empty list gives null.
		/// </summary>
		private Player SelectOpponent(Bot bot, List<Player> opponents)
		{
			Player result = null;
			int maxNearEnemiesCount = 0;
			using (List<Player>.Enumerator enumerator = opponents.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Player opponent = enumerator.Current;
					int nearEnemiesCount = opponents.Count((Player nearEnemy) => {
						if (nearEnemy == opponent)
						{
							return false;
						}
						float distance = Vector3.Distance(opponent.CurrentUnit.transform.position, nearEnemy.CurrentUnit.transform.position);
						return distance < this.NearDistance;
					});
					if (nearEnemiesCount >= maxNearEnemiesCount)
					{
						maxNearEnemiesCount = nearEnemiesCount;
						result = opponent;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Only horizontal angle counts, since pitch and roll of the look direction are zeroed. A
		/// RotationRange of 120 accepts opponents within 60 degrees of the slot facing. The check
		/// assumes the bot has a slot, unit and weapon.
		/// </summary>
		private bool InAimingRange(Bot bot, Player opponent)
		{
			MapPoint point = bot.CurrentSlot.Point;
			Quaternion rotation = point.transform.rotation;
			Vector3 position = bot.CurrentUnit.transform.position;
			Vector3 opponentPosition = opponent.CurrentUnit.FirstChest.position;
			float maxDistance = bot.CurrentUnit.CurrentWeapon.GetMaxDistance();
			if (Vector3.Distance(position, opponentPosition) > maxDistance)
			{
				return false;
			}
			Quaternion lookRotation = Quaternion.LookRotation(opponentPosition - position);
			lookRotation = Quaternion.Euler(lookRotation.eulerAngles.ChangeX(0f).ChangeZ(0f));
			return Quaternion.Angle(lookRotation, rotation) <= this.RotationRange / 2f;
		}
	}
}
