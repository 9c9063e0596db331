/*
 * Decides whether a player can be stunned and for how long, using only the time of the last stun
 * and three durations read from FightSettings at construction. A caller checks CanStun and then
 * calls Stun, which restarts every window. For example, with duration 2, cooldown 3 and
 * invulnerable time 1, a stun at t=10 lasts until 12, invulnerability lasts until 13, and the next
 * stun is allowed only after 15.
 */
using ServerData;
using ServerSide.Time;
using System;
using UI.Screens.Common;
using UnityEngine;
using Yarx.Subjects;

namespace Network.Client
{
	public class PlayerStunController
	{
		public const int NO_STUN = 0;

		private readonly float _receiveStunCooldown;
		private readonly float _stunDuration;
		private readonly float _invulnerableTime;
		private readonly Action _setStunState;
		private Player _player;
		/// <summary>
		/// Starting at -float.MaxValue puts every window far in the past, so a new player is not
		/// stunned and can be stunned at once.
		/// </summary>
		private float _lastStunStartTime = -float.MaxValue;

		public PlayerStunController(Player player, Action setStunState)
		{
			_player = player;
			LastStunType = new UnityBehavior<int>(NO_STUN);

			Storage storage = ServerData.Storage.GetStorage();
			_setStunState = setStunState;
			_stunDuration = storage.FightSettings.StunDuration;
			_receiveStunCooldown = storage.FightSettings.NextStunDelay;
			_invulnerableTime = storage.FightSettings.AfterStunInvulnerableTime;
		}

		public UnityBehavior<int> LastStunType { get; private set; }

		public bool CanStun(int stunId)
		{
			// Only units of PlayerType.Player qualify, and only with a nonzero stun id while
			// outside the psi state.
			bool isPlayer = _player.Type == Player.PlayerType.Player;
			bool isInPsiState = _player.CurrentState == _player.PsiState;
			if (isPlayer && stunId != NO_STUN && !isInPsiState)
			{
				float canStunTime = _lastStunStartTime + _stunDuration + _receiveStunCooldown;
				bool isAvailableStunTime = GameTime.Time > canStunTime;

				return isAvailableStunTime && _player.Alive && !_player.IsInvulnerable();
			}

			return false;
		}

		/// <summary>
		/// Does not check CanStun itself. It publishes the stun type to LastStunType subscribers
		/// and then invokes the state callback.
		/// </summary>
		public void Stun(int stunType)
		{
			_lastStunStartTime = GameTime.Time;
			LastStunType.OnNext(stunType);
			_setStunState.SafeInvoke();
		}

		public bool IsStunned()
		{
			float stunEndTime = _lastStunStartTime + _stunDuration;
			bool isStunned = stunEndTime > GameTime.Time;

			return isStunned;
		}

		public bool IsInvulnerable()
		{
			float invulnerableEndTime = _lastStunStartTime + _stunDuration + _invulnerableTime;
			return invulnerableEndTime > GameTime.Time;
		}
	}
}
