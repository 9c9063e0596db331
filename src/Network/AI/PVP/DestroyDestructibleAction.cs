/*
 * Shoots at a destructible object, chosen by how many opponents stand within its radius.
 * IsAvailable picks and stores the target, which RecalculateModifier and AimAtOpponent then rely
 * on, so it must run first. Weight modifiers report either that opponent count or the share of the
 * target's current health the weapon deals per second.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Network.Client;
using UnityEngine;

namespace Network.AI.PVP
{
	[System.Serializable]
	public class DestroyDestructibleAction : ShootAndReloadAction
	{
		private Destructable _target;

		public override bool IsAvailable(Bot bot)
		{
			_target = GetTarget(bot);
			return base.IsAvailable(bot) && _target != null && _target.Health > 0;
		}

		public override bool RecalculateModifier(Bot bot, WeightModifier.Kind kind, ref float value)
		{
			if (_target == null)
			{
				return false;
			}
			List<Player> opponents = bot.GetOpponents();
			if (kind == WeightModifier.Kind.Count)
			{
				value = GetCount(_target, opponents);
				return true;
			}
			if (kind == WeightModifier.Kind.Damage)
			{
				Weapon weapon = bot.Weapon;
				// Example: 50 damage per second against 200 health gives 0.25; anything at or
				// above the target's health clamps to 1.
				value = Mathf.Clamp01(weapon.DamagePerSecond() / _target.CurrentHealth);
				return true;
			}
			return false;
		}

		private Destructable GetTarget(Bot bot)
		{
			List<Destructable> destructibles = bot.CurrentGame.World.Destructibles;
			List<Player> opponents = bot.GetOpponents();
			Destructable result = null;
			int maxCount = 0;
			foreach (Destructable item in destructibles)
			{
				// Objects that deal neither normal nor explosion damage, or are already destroyed,
				// are ignored.
				if ((item.Damage <= 0 && item.ExplosionDamage <= 0) || item.Health <= 0)
				{
					continue;
				}
				int count = GetCount(item, opponents);
				// The strict comparison keeps the first of equal counts. Because maxCount starts
				// at zero, an object with no opponents nearby is never chosen.
				if (count > maxCount)
				{
					result = item;
					maxCount = count;
				}
			}
			return result;
		}

		private int GetCount(Destructable target, List<Player> opponents)
		{
			int count = 0;
			foreach (Player opponent in opponents)
			{
				if (Distance(opponent, target) < target.Radius)
				{
					count++;
				}
			}
			return count;
		}

		private float Distance(Player player, Destructable destructible)
		{
			return Vector3.Distance(player.CurrentUnit.transform.position, destructible.transform.position);
		}

		protected override void AimAtOpponent(Bot bot)
		{
			if (_target != null)
			{
				bot.AimAtOpponent(_target.ShootTarget);
			}
		}
	}

	[AddComponentMenu("AI/Pvp/Destroy Destructible Action")]
	public class DestroyDestructibleActionDescription : ActionDescription
	{
		public DestroyDestructibleAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
