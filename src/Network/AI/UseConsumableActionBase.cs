/*
 * Abstract base for bot actions that use a consumable, which each subclass supplies through
 * GetConsumable. The action is available when the consumable has charges left and an opponent
 * exists. BeginInvoke starts the use and faces the target, Invoke keeps aiming each tick, and
 * LastInvoke fires the consumable. RecalculateModifier supplies values for the Count and
 * DamageDone weight kinds.
 */
using Network.Client;
using Network.Client.Consumable;
using System;
using UnityEngine;

namespace Network.AI
{
	[Serializable]
	public abstract class UseConsumableActionBase : ActionBase
	{
		public float PrepareTime = 1;

		public override bool IsAvailable(Bot bot)
		{
			var target = bot.GetOpponent();
			var consumable = GetConsumable(bot);
			var result = consumable != null && consumable.Count > 0 && target != null;

			return base.IsAvailable(bot) && result;
		}

		public override bool RecalculateModifier(Bot bot, WeightModifier.Kind kind, ref float value)
		{
			var target = bot.GetOpponent();
			var opponents = bot.GetOpponents(false);

			// Count is the target plus every other opponent closer to it than the consumable's
			// radius; with radius 3 and others at 2 and 5, the value is 2.
			if (kind == WeightModifier.Kind.Count && target != null)
			{
				var radius = GetRadius(bot);
				var monstersInRadius = opponents.FindAll(item => item != target && Distance(target, item) < radius);
				value = monstersInRadius.Count + 1;
				return true;
			}

			// NOTE: Это пример более продвинутого способа просчета значимости
			if (kind == WeightModifier.Kind.DamageDone && target != null)
			{
				var consumable = GetConsumable(bot);
				var impactConsumable = consumable as Impact;
				if (impactConsumable == null) { return false; } // NOTE : на данный момент больше ничего не реализовано
				if (consumable.Type != ConsumableType.Launcher && consumable.Type != ConsumableType.Grenade) { return false; } // NOTE : на данный момент больше ничего не реализовано
				var impactDamage = Mathf.RoundToInt(impactConsumable.GetImpactAmount(bot));
				var totalPossibleDamage = GetTotalPossibleMadeDamage(bot, impactConsumable, target, opponents);
				// Example: an impact of 50 with a critical hit on the target (×2 = 100) plus one
				// other opponent in range (50) gives 150 / 50 = 3.
				value = totalPossibleDamage / impactDamage;
				Debug.LogFormat("Weight Modificator DamageDone debug information : Impact Damage = {0}, Total Damage = {1}, Result Value = {2}", impactDamage, totalPossibleDamage, value);
				return false;
			}

			return false;
		}

		#region DamageDone Helper Methods
		// NOTE: Мы должны узнать, что попадем именно в таргет, а не в мимо бегущих ботов
		private static float GetTotalPossibleMadeDamage( Bot bot, Impact impactConsumable, Player opponent, System.Collections.Generic.List<Player> opponents)
		{
			var radius = impactConsumable.Radius;
			var criticalArea = impactConsumable.CriticalArea;
			var criticalRadius = criticalArea.CriticalRadius;
			var criticalMultiplier = criticalArea.CriticalMultiplier;
			var height = impactConsumable.Height;
			var targetPosition = opponent.CurrentUnit.transform.position;
			var impactDamage = Mathf.RoundToInt(impactConsumable.GetImpactAmount(bot));

			var totalDamage = 0f;
			// Opponents farther than the radius from the cylindrical explosion add nothing; those
			// inside the critical radius add the impact damage times the critical multiplier.
			foreach (var item in opponents)
			{
				var distance = item.CurrentUnit.GetDistanceToCylindricExplosion(targetPosition, height);
				// NOTE : Мы проверяем получил бот урон, если он попал а дистанцию взрыва , если нет мы даже не считаем этого бота для суммы урона
				if (distance > radius) { continue; }
				var modifier = distance < criticalRadius ? criticalMultiplier : 1;
				totalDamage += (modifier * impactDamage);
			}

			return totalDamage;
		}
		private static float Distance(Player target, Player other)
		{
			return Vector3.Distance(target.CurrentUnit.transform.position, other.CurrentUnit.transform.position);
		}
		/// <summary>
		/// Non-Impact consumables have radius 0, so Count finds no neighbours and the value is 1.
		/// </summary>
		private float GetRadius(Bot bot)
		{
			var consumable = GetConsumable(bot);
			var radius = 0f;
			var impactConsumable = consumable as Impact;
			if (impactConsumable != null)
			{
				radius = impactConsumable.Radius;
			}

			return radius;
		}
		#endregion

		protected abstract BaseConsumable GetConsumable(Bot bot);

		public override float BeginInvoke(Bot bot)
		{
			bot.UseConsumable(GetConsumable(bot), Vector3.zero);

			var target = bot.GetOpponent();
			if (target != null && target.CurrentUnit != null)
			{
				var rotation = Quaternion.identity;
				bot.LookAt(target.CurrentUnit.transform, ref rotation);
				bot.SetConsumableTarget(target.CurrentUnit.transform.position);
			}

			// PrepareTime is the action's duration before LastInvoke fires.
			return PrepareTime;
		}

		public override void Invoke(Bot bot)
		{
			var consumable = GetConsumable(bot);
			var target = bot.GetOpponent();

			if (target != null && target.CurrentUnit != null)
			{
				var aimTarget = GetAimTarget(target.CurrentUnit, consumable);
				bot.AimAtOpponent(aimTarget);
			}
		}

		private Transform GetAimTarget(Unit unit, BaseConsumable consumable)
		{
			// A null consumable is treated as None, which aims at the unit's transform; PsiPower
			// aims at the chest bone.
			var type = consumable != null ? consumable.Type : ConsumableType.None;
			switch (type)
			{
				case ConsumableType.PsiPower:
					return unit.FirstChest;
				default:
					return unit.transform;
			}
		}

		public override void LastInvoke(Bot bot)
		{
			GetConsumable(bot).OnFire(bot);
		}
	}
}
