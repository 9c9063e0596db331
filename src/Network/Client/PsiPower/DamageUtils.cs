/*
 * Applies a fixed damage amount from an owner to each player or destructible in a list. Players
 * get a freshly built hit record each, and destructibles are damaged part by part through the
 * game.
 */
using System.Collections.Generic;
using GamePlay;
using ServerData;
using UnityEngine;

namespace Network.Client.PsiPower
{
	public static class DamageUtils
	{
		private const int PROJECTILES_COUNT_STUB = 15;

		public static void MadeDamage(List<Player> targets, Player owner, int weaponId, int resultDamage, DamageTypeCode damageType, bool friendlyFire = false)
		{
			foreach (var target in targets)
			{
				// A new Damage and HpData is built for every target, with no body part and no
				// grenade type.
				Damage damage = new Damage(damageType, GamePlay.Grenade.TypeE.None, BodyParts.None, resultDamage);
				HpData hpData = HpData.Create(target.FullHealth, resultDamage, damage, target.Health,
					owner.Id, target.Id, weaponId, Player.PlayerType.Enemy);
				// The post-increment gives each target in one call its own counter value from the
				// owner's unit.
				hpData.Counter = owner.CurrentUnit.BulletCounter++;
				hpData.ProjectilesCount = PROJECTILES_COUNT_STUB;
				hpData.FriendlyFire = friendlyFire;
				target.Hit(hpData);
			}
		}

		public static void MadeDamage(List<Destructable> targets, Player owner, int weaponId, int resultDamage, DamageTypeCode damageType, Game game)
		{
			foreach (var target in targets)
			{
				// A target that ignores grenade damage, or an ally hit by psi damage, is
				// skipped. Targets after it in the list still get damage.
				if (!target.IsReceiveGrenadeDamage)
				{
					continue;
				}

				bool isOwnerAlly = owner.Group == target.Group;
				bool isDamageTypePsi = damageType == DamageTypeCode.PsiPower;
				if (isOwnerAlly && isDamageTypePsi)
				{
					continue;
				}

				// Each part of a target is damaged with the full resultDamage, so a target with
				// three parts receives it three times.
				foreach (DestructablePart part in target.Parts)
				{
					game.ApplyDamageToDestructable(owner.Id, string.Empty, target.Id, part, resultDamage, part.transform.position);
				}
			}
		}
	}
}
