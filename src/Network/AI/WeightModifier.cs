/*
 * Scales one factor in a bot's choice of action. Each modifier pairs a Kind with a multiplier.
 * Modify looks up that kind's function in a static table, computes a raw value for the bot and
 * action, and multiplies it by Modifier. Several kinds ask the action itself through
 * RecalculateModifier, so an action can supply its own value.
 */
using Network.Client;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network.AI
{
	[Serializable()]
	public class WeightModifier
	{
		public enum Kind
		{
			None = 0,
			SelfHealth = 1,
			TargetHealth = 2,
			SelfCovered = 3,
			TargetCovered = 4,
			/// <summary>
			/// Кол-во врагов поблизости.
			/// </summary>
			Count = 5,
			/// <summary>
			/// Возможный нанесенный урон в секунду.
			/// </summary>
			Damage = 6,
			/// <summary>
			/// Кол-во горящих зон поблизости
			/// </summary>
			DamageZone = 8,
			/// <summary>
			/// Кол-во активных(для Launcher) зон поблизости
			/// </summary>
			DangerZone = 9,
			/// <summary>
			/// Использовать только для ConsumableActions
			/// Высчитывает как КолВо = нанесенному таргету урону, делить кол-во урона в secounds, необходимой для активации (если это FirstAid, то этот номер показывает сколько очков хп будет добавлено таргету)
			/// </summary>
			DamageDone = 10,
			/// <summary>
			/// Стоит ли бот в навесе
			/// </summary>
			IsStanding = 11,
			/// <summary>
			/// Есть ли боту психосигналы у бота
			/// </summary>
			HasPsiPotential = 12,
			/// <summary>
			/// Является ли таргет другом
			/// </summary>
			TargetIsCompanion = 13,
		}

		/// <summary>
		/// The fields are serialized so the kind and multiplier can be set in the inspector.
		/// </summary>
		[SerializeField]
		Kind _modifierKind;
		[SerializeField]
		float _modifier;

		public WeightModifier(Kind kind, float modifier = 0f)
		{
			ModifierKind = kind;
			Modifier = modifier;
		}

		public Kind ModifierKind
		{
			get { return _modifierKind; }
			private set { _modifierKind = value; }
		}

		public float Modifier
		{
			get { return _modifier; }
			set { _modifier = value; }
		}

		/// <summary>
		/// One table shared by all modifiers; it holds no entry for None.
		/// </summary>
		static Dictionary<Kind, Func<WeightModifier, Bot, ActionBase, float>> _modifiers;

		static WeightModifier()
		{
			// DamageDone shares CountModify, which passes ModifierKind on, so the action still
			// receives DamageDone.
			_modifiers = new Dictionary<Kind, Func<WeightModifier, Bot, ActionBase, float>>()
			{
				{ Kind.SelfHealth, (modifier, bot, action) => bot.NormalizedHealth },
				{ Kind.TargetHealth, (modifier, bot, action) => modifier.TargetHealthModify(bot) },
				{ Kind.SelfCovered, (modifier, bot, action) => modifier.CoveredModify(bot) },
				{ Kind.TargetCovered, (modifier, bot, action) => modifier.TargetCoveredModify(bot) },
				{ Kind.Count, (modifier, bot, action) => modifier.CountModify(bot, action) },
				{ Kind.Damage, (modifier, bot, action) => modifier.DamageModify(bot, action) },
				{ Kind.DamageZone, (modifier, bot, action) => modifier.DamageZoneModify(bot, action) },
				{ Kind.DangerZone, (modifier, bot, action) => modifier.DangerZoneModify(bot, action) },
				{ Kind.DamageDone, (modifier, bot, action) => modifier.CountModify(bot, action) },
				{ Kind.IsStanding, (modifier, bot, action) => modifier.IsStanding(bot, action) },
				{ Kind.HasPsiPotential, (modifier, bot, action) => modifier.HasPsiPotential(bot, action) },
				{ Kind.TargetIsCompanion, (modifier, bot, action) => modifier.TargetIsCompanion(bot, action) },
			};
		}

		public float Modify(Bot bot, ActionBase aciton)
		{
			// Example: SelfHealth with a bot at 0.4 health and Modifier 2 gives 0.8; a kind not in
			// the table logs a warning and gives 0.
			if (_modifiers.ContainsKey(ModifierKind))
			{
				return _modifiers[ModifierKind](this, bot, aciton) * Modifier;
			}

			Debug.LogWarning("Couldn't find a modifier " + ModifierKind);

			return 0;
		}

		private float TargetHealthModify(Bot bot)
		{
			var target = bot.GetOpponent();
			return target != null ? target.NormalizedHealth : 0;
		}

		/// <summary>
		/// Takes a Player so it works for the target too. It returns 0 while moving, without a
		/// point, or with a pending NextSlot; otherwise it returns the cover's normalized health.
		/// </summary>
		private float CoveredModify(Player bot)
		{
			if (bot.IsMoving)
			{
				return 0f;
			}

			var slot = bot.CurrentSlot;
			if (slot == null || slot.Point == null || bot.NextSlot != null)
			{
				return 0f;
			}

			var destructable = slot.Point.Destructable;

			var value = destructable == null ? 0f : destructable.GetNormolizedHealth();
			return value;
		}

		private float TargetCoveredModify(Bot bot)
		{
			var target = bot.GetOpponent();
			return target == null ? 0f : CoveredModify(target);
		}

		private float CountModify(Bot bot, ActionBase action)
		{
			var value = 0f;
			// The action's return value is ignored; the value stays 0 if the action does not
			// handle this kind.
			action.RecalculateModifier(bot, ModifierKind, ref value);
			return value;
		}

		private float IsStanding(Bot bot, ActionBase action)
		{
			return bot.CurrentUnit.CurrentPose == Pose.Stand ? 1 : 0;
		}

		private float HasPsiPotential(Bot bot, ActionBase action)
		{
			return bot.HasPsiPotential ? 1 : 0;
		}

		private float TargetIsCompanion(Bot bot, ActionBase action)
		{
			return bot.TargetPlayer != null && bot.TargetPlayer.Type == Player.PlayerType.Ally ? 1 : 0;
		}

		private float DamageModify(Bot bot, ActionBase action)
		{
			var value = 0f;
			// An action that returns true overrides the default weapon-based estimate.
			if (action.RecalculateModifier(bot, ModifierKind, ref value))
			{
				return value;
			}

			var target = bot.GetOpponent();
			if (target != null)
			{
				var weapon = bot.Weapon;
				// The share of the target's health dealt per second, capped at 1: DPS 20 against
				// 100 HP gives 0.2, and DPS 150 against 100 HP gives 1.
				value = Mathf.Clamp01(weapon.DamagePerSecond() / target.Health);
			}

			return value;
		}

		private float DamageZoneModify(Bot bot, ActionBase action)
		{
			return ZoneModify(bot, DamageZoneModify);
		}

		private static float DamageZoneModify(Vector3 position, Destructable destructable)
		{
			return destructable.IsDamaging ? 1 : 0;
		}

		private float DangerZoneModify(Bot bot, ActionBase action)
		{
			return ZoneModify(bot, DangerZoneModify);
		}

		private static float DangerZoneModify(Vector3 position, Destructable destructable)
		{
			// Zones that deal damage but have no positive damage period.
			return destructable.Damage > 0 && destructable.DamagePeriodInSeconds <= 0 ? 1 : 0;
		}

		private float ZoneModify(Bot bot, Func<Vector3, Destructable, float> func)
		{
			var result = 0f;
			var destructables = bot.CurrentGame.World.Destructibles;
			var position = bot.CurrentUnit.transform.position;

			for (var i = 0; i < destructables.Count; i++)
			{
				var destructable = destructables[i];
				if (destructable == null || !InRadius(position, destructable))
				{
					continue;
				}

				// Each destructable in range adds its value to the result, giving a count of nearby zones.
				result += func(position, destructable);
			}

			return result;
		}

		private static bool InRadius(Vector3 position, Destructable destructible)
		{
			// Strictly inside the zone's own radius; a bot exactly on the edge is not counted.
			return Vector3.Distance(position, destructible.transform.position) < destructible.Radius;
		}
	}
}
