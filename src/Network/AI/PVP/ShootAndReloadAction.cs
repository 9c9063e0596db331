/*
 * Extends ShootAction for PVP bots. The bot stands up, aims at the opponent's head or chest, and
 * begins firing only once its aim ray passes within a random offset of that target. BeginInvoke
 * adds the time needed to turn toward the target at AimingVelocity. When the current opponent
 * dies, Invoke switches to the nearest living one within NextTargetSearchRadius, or stops if there
 * is none. LastInvoke puts the bot down again.
 */
using Newtonsoft.Json;
using Network.Client;
using UnityEngine;

namespace Network.AI.PVP
{
	[System.Serializable]
	public class ShootAndReloadAction : ShootAction
	{
		[Header("Target (by default a chest)")]
		public bool Head;

		[Space]
		public float NextTargetSearchRadius;

		private Player _opponent;

		private float _startFireOffset;

		private bool _isShootStarted;

		public override bool IsAvailable(Bot bot)
		{
			return base.IsAvailable(bot) && bot.Weapon.CanShoot;
		}

		public override float BeginInvoke(Bot bot)
		{
			bot.Up();
			BotInfo info = bot.Description.Info;
			ServerData.Bot storageBot = bot.Description.StorageBot;
			_opponent = bot.GetOpponent();
			_startFireOffset = Random.Range(info.StartFireMinOffset, info.StartFireMaxOffset);
			float angleToTarget = Vector3.Angle(GetTarget(bot).position - bot.CurrentUnit.transform.position, bot.CurrentUnit.transform.forward);
			// Example: 90 degrees at an AimingVelocity of 180 adds 0.5 seconds; a zero or negative
			// velocity adds nothing.
			float turnTime = ((!(storageBot.AimingVelocity > 0f)) ? 0f : (angleToTarget / storageBot.AimingVelocity));
			StartTime = 0f;
			_isShootStarted = false;
			return base.BeginInvoke(bot) + turnTime;
		}

		public override void Invoke(Bot bot)
		{
			if (!_opponent.Alive)
			{
				_opponent = FindNearestOpponent(bot, _opponent, NextTargetSearchRadius);
				if (_opponent != null)
				{
					bot.SetOpponent(_opponent);
				}
				else
				{
					bot.StopAction();
					return;
				}
			}
			base.Invoke(bot);
		}

		public override void LastInvoke(Bot bot)
		{
			_opponent = null;
			base.LastInvoke(bot);
			bot.Down();
		}

		protected override bool WaitStart(Bot bot)
		{
			if (_isShootStarted)
			{
				return false;
			}
			AimAtOpponent(bot);
			Vector3 aimingBonePosition = bot.CurrentUnit.GetAimingBonePosition();
			Transform target = GetTarget(bot);
			if (target == null)
			{
				return false;
			}
			Vector3 position = target.position;
			Vector3 toTarget = position - aimingBonePosition;
			// Projects the target onto the aim ray. The distance from the target to that
			// projection is how far a shot would miss.
			Vector3 point = Vector3.Project(toTarget, bot.CurrentUnit.TargetRay.direction) + aimingBonePosition;
			float missDistance = Vector3.Distance(point, position);
			// Once the aim is close enough, firing starts, and later calls return false without
			// aiming again.
			if (missDistance < _startFireOffset)
			{
				_isShootStarted = true;
				OnCompleteWaitTime(bot);
				return false;
			}
			return true;
		}

		private Transform GetTarget(Bot bot)
		{
			Player opponent = bot.GetOpponent();
			if (opponent == null || opponent.CurrentUnit == null)
			{
				return null;
			}
			Unit currentUnit = opponent.CurrentUnit;
			return Head ? currentUnit.Head : currentUnit.FirstChest;
		}

		protected override bool IsThereOpponent(Bot bot)
		{
			// Counts as having an opponent while the stored one is alive, even if the base check
			// fails.
			return base.IsThereOpponent(bot) || (_opponent != null && _opponent.Alive);
		}
	}

	[AddComponentMenu("AI/Pvp/PVP Shoot Action")]
	public class ShootAndReloadActionDescription : ActionDescription
	{
		public ShootAndReloadAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
