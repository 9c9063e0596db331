/*
 * Runs a bot's melee attack as a small state machine held in a delegate. Preparing waits
 * PrepareTime, Attacking repeats punches for a random time between DurationMin and DurationMax,
 * and Exiting waits ExitTime before stopping the action. Invoke runs the current state only while
 * the bot is not moving, and counts the shared _timer down by game delta time. Damage lands when
 * the animator raises an Attack event, against opponents inside a cone from the bot toward a
 * pooled attack-point object. When no opponent is in reach, the bot relocates to the related map
 * point nearest the opponent.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using Network.Client;
using ServerSide.Time;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class MeleeAction : ActionBase
	{
		/// <summary>
		/// Origin of the damage cone; SelectOpponent sets it to the position the attack is measured
		/// from.
		/// </summary>
		protected Vector3 _position;

		public float PrepareTime = 1f;

		public float MoveDelay;

		public float AttackDelay = 1f;

		public float Velocity = 4f;

		public float ExitTime = 1f;

		public bool Dash;

		public float DurationMin;

		public float DurationMax;

		public float MoveDuration = 2f;

		public float DamageZoneAngle;

		public float DamageZoneAdditionalLength;

		public bool DontAttackEmptyDamageZone;

		/// <summary>
		/// Every state reuses this timer: first the preparation time, then the attack duration,
		/// then the exit time.
		/// </summary>
		protected float _timer;

		/// <summary>
		/// Cooldown between punches. It is set to AttackDelay after each hit and counted down in
		/// Attacking.
		/// </summary>
		protected float _delay;

		protected float _duration;

		/// <summary>
		/// Pooled empty object placed where the opponent stood when selected. It fixes the
		/// direction of the damage cone until ResetAttackPoint clears it.
		/// </summary>
		protected GameObject _attackPoint;

		protected bool _isAttacking;

		/// <summary>
		/// Time left before TryMoveToOpponent may relocate the bot. It is decremented only when
		/// TryMoveToOpponent runs.
		/// </summary>
		protected float _moveDelay;

		protected Bot _bot;

		protected Action<Bot> _behaviour;

		public override bool IsAvailable(Bot bot)
		{
			MapPoint point = bot.CurrentSlot.Point;
			// Only points with a positive melee radius support this attack.
			return IsAvailableBase(bot) && point.RadiusMeleeAttack > 0f;
		}

		protected bool IsAvailableBase(Bot bot)
		{
			return base.IsAvailable(bot);
		}

		public override float BeginInvoke(Bot player)
		{
			_isAttacking = false;
			_duration = UnityEngine.Random.Range(DurationMin, DurationMax);
			_timer = PrepareTime;
			_delay = 0f;
			_bot = player;
			_bot.ResetOpponent();
			_behaviour = Preparing;
			// With an opponent in reach the bot starts aiming at once. Otherwise the move delay is
			// zeroed, so TryMoveToOpponent relocates straight away.
			if (SelectOpponent(player))
			{
				_moveDelay = MoveDelay;
				player.CurrentUnit.IsFiring = true;
				SetMeleeAiming(player, true);
			}
			else
			{
				_moveDelay = 0f;
				TryMoveToOpponent(player);
			}
			player.CurrentUnit.IsDetonateOrMelee = true;
			// Infinite duration: the action lasts until StopAction is called, for example from
			// Exiting.
			return float.PositiveInfinity;
		}

		public override void Break(Bot bot, BreakReason reason)
		{
			SetMeleeAiming(bot, false);
			bot.CurrentUnit.IsDetonateOrMelee = false;
		}

		protected virtual void SetMeleeAiming(Bot bot, bool active)
		{
			if (active)
			{
				if (!(_attackPoint == null))
				{
					bot.CurrentUnit.SetMeleeAiming(_position, _attackPoint.transform.position, DamageZoneAngle, DamageZoneAdditionalLength);
				}
			}
			else
			{
				bot.CurrentUnit.DisableMeleeAiming();
			}
		}

		public override void Invoke(Bot bot)
		{
			// Nothing advances while the bot is moving, so all timers pause during relocation.
			if (!bot.IsMoving)
			{
				if (_attackPoint != null)
				{
					bot.AimAtOpponent(_attackPoint.transform);
				}
				_behaviour(bot);
				_timer -= GameTime.DeltaTime;
			}
		}

		public override void OnAnimatorEvent(Bot bot, string name)
		{
			if (name == "Attack")
			{
				OnAttack();
			}
		}

		private void Preparing(Bot bot)
		{
			if (_timer <= 0f)
			{
				FinishPreparing(bot);
			}
		}

		protected void FinishPreparing(Bot bot)
		{
			PrepareAttack();
			_behaviour = Attacking;
		}

		protected virtual void PrepareAttack()
		{
			_timer = _duration;
		}

		protected virtual void Attacking(Bot bot)
		{
			if (_timer <= 0f)
			{
				// Here the timer holds the attack duration set by PrepareAttack.
				Exit(bot);
				return;
			}
			if (_delay > 0f)
			{
				_delay -= GameTime.DeltaTime;
			}
			// After the cooldown the bot tries to punch on every tick. TryStartAttack ignores
			// calls while a punch is still in progress.
			if (_delay <= 0f)
			{
				bot.CurrentUnit.IsFiring = true;
				TryStartAttack(bot);
				SetMeleeAiming(bot, true);
			}
		}

		protected void Exit(Bot bot)
		{
			bot.CurrentUnit.IsFiring = false;
			StopAttack(bot);
			_timer = ExitTime;
			_behaviour = Exiting;
			SetMeleeAiming(bot, false);
		}

		private void Exiting(Bot bot)
		{
			if (_timer <= 0f)
			{
				bot.StopAction();
			}
		}

		public override void LastInvoke(Bot bot)
		{
			ResetAttackPoint();
			SetMeleeAiming(bot, false);
			bot.CurrentUnit.IsDetonateOrMelee = false;
		}

		private void OnAttack()
		{
			foreach (Player opponent in _bot.GetOpponents())
			{
				if (IsInDamageZone(opponent))
				{
					_bot.Attack(opponent, false, ServerData.BodyParts.general, null, false, true, 0);
				}
			}
			// Clearing the flag and restarting the cooldown means the next punch starts only after
			// AttackDelay.
			_isAttacking = false;
			_delay = AttackDelay;
		}

		public override void OnStopMove(Bot bot)
		{
			_moveDelay = MoveDelay;
			StopAttack(bot);
		}

		private void TryStartAttack(Bot bot)
		{
			if (bot.IsMoving || _isAttacking)
			{
				return;
			}
			if (SelectOpponent(bot))
			{
				_moveDelay = MoveDelay;
				bot.CurrentUnit.SetAnimatorTrigger("Punch");
				_isAttacking = true;
				SetMeleeAiming(bot, true);
			}
			else
			{
				TryMoveToOpponent(bot);
			}
		}

		protected bool SelectOpponent(Bot bot)
		{
			return SelectOpponent(bot, bot.CurrentSlot.Point, bot.CurrentUnit.transform.position);
		}

		protected bool SelectOpponent(Bot bot, MapPoint point, Vector3 position)
		{
			_position = position;
			// With DontAttackEmptyDamageZone set, an existing attack point whose cone holds no
			// opponent counts as no target, so the caller moves instead.
			if (DontAttackEmptyDamageZone && _attackPoint != null && bot.GetOpponents().Find(IsInDamageZone) == null)
			{
				return false;
			}
			// A new attack point is made only when none exists, so the cone keeps pointing where
			// the opponent stood at selection.
			if (_attackPoint == null)
			{
				bot.ResetOpponent();
				Player opponent = _bot.GetOpponent((Player p) => IsInPointRadius(point, p));
				if (opponent == null)
				{
					return false;
				}
				_attackPoint = Singleton<GamePlay.SharedPool>.Instance.GetEmptyObject();
				_attackPoint.transform.position = opponent.CurrentUnit.transform.position;
			}
			return true;
		}

		protected void TryMoveToOpponent(Bot bot)
		{
			// Counts down once per call; relocation happens only after MoveDelay has run out.
			_moveDelay -= GameTime.DeltaTime;
			if (!(_moveDelay > 0f))
			{
				ResetAttackPoint();
				bot.ResetOpponent();
				bot.UpdatePriorityTarget();
				Player opponent = bot.GetOpponent();
				if (opponent != null)
				{
					MapPoint point = bot.CurrentSlot.Point;
					// Candidates are related points that have a free slot and whose own related
					// points, other than the current one, have no busy slot.
					List<MapPoint> candidates = point.Related.FindAll((MapPoint p) => p.Related.Find((MapPoint item) => item != point && item.HasBusySlot()) == null && p.HasFreeSlot());
					if (candidates.Count != 0)
					{
						Vector3 position = opponent.CurrentUnit.transform.position;
						// FindMax over inverse distance picks the candidate nearest the opponent.
						// For example, distances 2 and 4 score 0.5 and 0.25, so the first wins.
						MapPoint mapPoint = Assets.Scripts.Common.Utils.FindMax(candidates, (MapPoint p) => 1f / Vector3.Distance(position, p.transform.position));
						if (!(mapPoint == null))
						{
							StopAttack(bot);
							_delay = 0f;
							MapPoint.SlotData slot = mapPoint.TakeFreeSlot();
							if (Dash)
							{
								bot.Dash(slot, MoveDuration, true, true);
							}
							else
							{
								bot.Move(slot, Velocity, 0f, null, false);
							}
						}
					}
				}
			}
		}

		protected void StopAttack(Bot bot)
		{
			bot.CurrentUnit.ResetAnimatorTrigger("Punch");
		}

		private static bool IsInPointRadius(MapPoint point, Player opponent)
		{
			return Vector3.Distance(opponent.CurrentUnit.transform.position, point.transform.position) < point.RadiusMeleeAttack;
		}

		private bool IsInDamageZone(Player opponent)
		{
			if (_attackPoint == null)
			{
				return false;
			}
			return IsInDamageZone(_position, _attackPoint.transform.position, opponent.CurrentUnit.transform.position, DamageZoneAdditionalLength, DamageZoneAngle);
		}

		public static bool IsInDamageZone(Vector3 origin, Vector3 target, Vector3 position, float additional, float angle)
		{
			Vector3 toTarget = target - origin;
			// Example: with the target 3 units from the origin and additional set to 1, a unit 3.5
			// away passes the range test. It must then lie within angle degrees of the target
			// direction.
			if (Vector3.Distance(position, origin) > toTarget.magnitude + additional)
			{
				return false;
			}
			if (Vector3.Angle(toTarget, position - origin) > angle)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Deactivates the pooled object and forgets it, so the next SelectOpponent records a fresh
		/// opponent position.
		/// </summary>
		private void ResetAttackPoint()
		{
			if (!(_attackPoint == null))
			{
				_attackPoint.SetActive(false);
				_attackPoint = null;
			}
		}
	}

	[AddComponentMenu("AI/Melee Action")]
	public class MeleeActionDescription : ActionDescription
	{
		public MeleeAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
