/*
 * Extends the melee attack for bots on a point without a melee radius. IsAvailable looks for a
 * nearby point whose melee radius covers the current opponent. BeginInvoke reserves a slot there
 * and charges for PrepareTime, then the bot dashes to that slot. When the dash ends, OnStopMove
 * restarts the inherited melee sequence and skips straight to its attacking state. Later stops
 * behave as in the base class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Network.Client;
using ServerSide.Time;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class MeleeAfterDashAction : MeleeAction
	{
		[Tooltip("Время рывка к цели")]
		public float DashDuration = 1f;

		private float _dashTimer;

		/// <summary>
		/// Point chosen by IsAvailable and used by BeginInvoke, so the two must run in that order.
		/// </summary>
		private MapPoint _point;

		private MapPoint.SlotData _slot;

		private bool _isMoving;

		public override bool IsAvailable(Bot bot)
		{
			MapPoint point = bot.CurrentSlot.Point;
			// The reverse of MeleeAction's check: this action applies only where the current point
			// has no melee radius.
			if (!IsAvailableBase(bot) || point.RadiusMeleeAttack > 0f)
			{
				return false;
			}
			Player opponent = bot.GetOpponent();
			if (opponent == null)
			{
				return false;
			}
			Vector3 position = opponent.CurrentUnit.transform.position;
			List<MapPoint> nearPoints = bot.GetNearPoints();
			_point = null;
			foreach (MapPoint item in nearPoints)
			{
				float distance = Vector3.Distance(position, item.transform.position);
				if (item.RadiusMeleeAttack > 0f && distance < item.RadiusMeleeAttack)
				{
					_point = item;
					break;
				}
			}
			// _point is cleared above, so only a point found in this call counts.
			return _point != null;
		}

		public override float BeginInvoke(Bot player)
		{
			_bot = player;
			_bot.ResetOpponent();
			_isMoving = true;
			_behaviour = PrepareBehaviour;
			_timer = PrepareTime;
			_slot = _point.TakeFreeSlot();
			SetCharging(player, true);
			// The damage cone is measured from the reserved slot, where the bot will land, not
			// from where it stands now.
			SelectOpponent(player, _slot.Point, _slot.Transform.position);
			Player opponent = player.GetOpponent();
			Vector3 position = _slot.Transform.position;
			Vector3 opponentPosition = opponent.CurrentUnit.transform.position;
			player.CurrentUnit.ShowDetonateAiming(true, position);
			player.CurrentUnit.SetMeleeAiming(position, opponentPosition, DamageZoneAngle, DamageZoneAdditionalLength);
			// With a PrepareTime of zero or less, the dash starts immediately.
			if (_timer <= 0f)
			{
				DashImpl(player);
			}
			return float.PositiveInfinity;
		}

		public override void LastInvoke(Bot bot)
		{
			FreeSlot();
			base.LastInvoke(bot);
		}

		public override void Break(Bot bot, BreakReason reason)
		{
			// A stasis break leaves the slot, aiming and charging state untouched.
			if (reason != BreakReason.Stasis)
			{
				FreeSlot();
				bot.CurrentUnit.ShowDetonateAiming(false, Vector3.zero);
				SetCharging(bot, false);
				base.Break(bot, reason);
			}
		}

		private void FreeSlot()
		{
			if (_slot != null)
			{
				_slot.FreeSlot();
				_slot = null;
			}
		}

		private void DashImpl(Bot bot)
		{
			if (_slot != null)
			{
				bot.Dash(_slot, DashDuration, false, false);
			}
		}

		private void PrepareBehaviour(Bot bot)
		{
			if (!(_timer <= 0f))
			{
				if (_slot != null)
				{
					bot.AimAtOpponent(_slot.Transform);
				}
				// Dashes on the tick where the timer will reach zero. The base Invoke decrements
				// the timer after this behaviour runs.
				if (_timer - GameTime.DeltaTime <= 0f)
				{
					SetCharging(bot, false);
					DashImpl(bot);
				}
			}
		}

		private void SetCharging(Bot bot, bool state)
		{
			// The charging animation is toggled only when there is a preparation phase.
			if (PrepareTime > 0f)
			{
				bot.CurrentUnit.SetAnimatorBool("isCharging", state);
			}
		}

		public override void OnStopMove(Bot bot)
		{
			if (_isMoving)
			{
				// The slot reference is cleared before the base BeginInvoke resets the melee
				// state, so later LastInvoke or Break calls no longer free it. FinishPreparing
				// then skips the preparation wait.
				_slot = null;
				bot.CurrentUnit.ShowDetonateAiming(false, Vector3.zero);
				base.BeginInvoke(bot);
				FinishPreparing(bot);
				_isMoving = false;
			}
			else
			{
				_moveDelay = MoveDelay;
				StopAttack(bot);
			}
		}
	}

	[AddComponentMenu("AI/Melee After Dash Action")]
	public class MeleeAfterDashActionDescription : ActionDescription
	{
		public MeleeAfterDashAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
