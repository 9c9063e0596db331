/*
 * Moves a bot to a slot on a nearby map point, optionally shooting or aiming on the way.
 * BeginInvoke prefers a slot already queued in NextSlot; otherwise it reserves a free slot on a
 * random near point. Speed is the bot's base velocity times VelocityModifier. The action lasts
 * until the move ends, when OnStopMove stops it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class MoveAction : ActionBase
	{
		public float VelocityModifier = 1f;

		public bool Strafe;

		public bool Shooting;

		public bool IsAiming;

		public float PrepareTime;

		public float AnimationSpeed = 1f;

		/// <summary>
		/// Set when Break turns firing off, so the next Invoke turns firing back on; LastInvoke
		/// clears it.
		/// </summary>
		private bool _shouldRestoreIsFiring;

		public override bool IsAvailable(Bot bot)
		{
			return base.IsAvailable(bot) && (GetPoints(bot).Count > 0 || bot.NextSlot != null);
		}

		public override float BeginInvoke(Bot bot)
		{
			List<MapPoint> points = GetPoints(bot);
			MapPoint.SlotData slotData = bot.NextSlot ?? TakeNextSlot(points);
			if (slotData == null)
			{
				// Returning zero ends the action at once when no slot is available.
				return 0f;
			}
			if (bot.CurrentUnit.CurrentPose == Pose.Stand)
			{
				bot.Down();
			}
			bot.CurrentUnit.SetAnimatorFloat("AnimationSpeed", AnimationSpeed);
			if (Shooting)
			{
				bot.CurrentUnit.IsFiring = true;
			}
			float baseVelocity = bot.Description.StorageBot.BaseVelocity;
			bot.Move(slotData, baseVelocity * VelocityModifier, PrepareTime, null, Strafe);
			return float.PositiveInfinity;
		}

		private MapPoint.SlotData TakeNextSlot(List<MapPoint> nearPoints)
		{
			// Only one randomly chosen point is asked for a free slot.
			return (nearPoints.Count <= 0) ? null : Assets.Scripts.Common.Utils.GetRandom(nearPoints).TakeFreeSlot();
		}

		public override void Invoke(Bot bot)
		{
			bool shouldShoot = Shooting || IsAiming;
			if (_shouldRestoreIsFiring)
			{
				_shouldRestoreIsFiring = false;
				bot.CurrentUnit.IsFiring = true;
			}
			if (shouldShoot && bot.AimAtOpponent() && bot.Weapon.CanShoot)
			{
				bot.Shoot();
			}
		}

		public override void Break(Bot bot, BreakReason reason)
		{
			if (bot.CurrentUnit.IsFiring)
			{
				bot.CurrentUnit.IsFiring = false;
				bot.StopAimingNotification();
				bot.PlayerShootEndSound();
				_shouldRestoreIsFiring = true;
			}
			base.Break(bot, reason);
		}

		public override void LastInvoke(Bot bot)
		{
			_shouldRestoreIsFiring = false;
			if (Shooting)
			{
				bot.CurrentUnit.IsFiring = false;
			}
			bot.CurrentUnit.SetAnimatorFloat("AnimationSpeed", 1f);
		}

		private List<MapPoint> GetPoints(Bot bot)
		{
			List<MapPoint> result = bot.GetNearPoints();
			if (Shooting)
			{
				// While shooting, points that have a destructible are excluded.
				result = result.FindAll((MapPoint point) => point.Destructable == null);
			}
			return result;
		}

		public override void OnStopMove(Bot bot)
		{
			bot.StopAction();
		}
	}

	[AddComponentMenu("AI/Move Action")]
	public class MoveActionDescription : ActionDescription
	{
		public MoveAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
