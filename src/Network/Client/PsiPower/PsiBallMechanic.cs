/*
 * Psi power variant that fires a projectile. Activate loads the prefab from the resource path, and
 * once SpawnManager has created the object, OnCreateBullet places it at the player's right hand,
 * configures it and spawns it. The unit-level Activate does nothing, so the ConsumeClient path
 * spawns no ball through this mechanic.
 */
using GamePlay;
using ServerData;
using UnityEngine;

namespace Network.Client.PsiPower
{
	public class PsiBallMechanic : PsiPowerMechanic
	{
		private readonly int _itemId;
		private readonly Item.Psi.PsiPropertiesBall _psiPropertiesBall;
		private readonly string _bulletPath;
		/// <summary>
		/// Shot counter kept per mechanic instance and increased for each ball spawned.
		/// </summary>
		private int _counter;

		public PsiBallMechanic(int itemId, string bulletPath, Item.Psi.PsiPropertiesBall psiBall)
		{
			_itemId = itemId;
			_bulletPath = bulletPath;
			_psiPropertiesBall = psiBall;
		}

		public override void Activate(Player player, PsiPower psiPower, float damageModificator)
		{
			var prefab = Resources.Load<GameObject>(_bulletPath);
			SpawnManager.Create(prefab, gameObject => OnCreateBullet(player, gameObject, damageModificator, psiPower));
		}

		public override void Activate(Unit unit, PsiPower psiPower)
		{
		}

		private void OnCreateBullet(Player player, GameObject bulletGameObject, float damageModificator, PsiPower psiPower)
		{
			Unit unit = player.CurrentUnit;
			Vector3 position = unit.RightHand.transform.position;

			Storage storage = ServerData.Storage.GetStorage();

			bulletGameObject.transform.position = position;
			// The bullet takes the shooter's layer, and Game.SpawnObject below receives the same
			// layer.
			bulletGameObject.layer = unit.gameObject.layer;

			PsiBallBullet psiBallComponent = bulletGameObject.GetComponent<PsiBallBullet>();
			psiBallComponent.Type = WeaponKinds.None;
			psiBallComponent.DamageType = storage.PsiSettings.DamageType;
			psiBallComponent.Counter = _counter++;
			psiBallComponent.ProjectilesCount = 999999;
			psiBallComponent.ForcePosition = position;
			psiBallComponent.GroupId = (int)player.Group;
			psiBallComponent.VelocityModifier = 1;

			// Aims at the target unit's chest when PsiPower carries a target id that resolves to a
			// unit. Otherwise the ball follows the unit's current aiming ray.
			Unit targetUnit = string.IsNullOrEmpty(psiPower.TargetUnitId) ? null : Unit.GetUnit(psiPower.TargetUnitId);
			Vector3 direction = targetUnit != null ? (targetUnit.Chest.position - position).normalized : unit.TargetRay.direction;

			psiBallComponent.Init(position, direction, player.Timestamp, player.Id, _itemId);
			psiBallComponent.InitializePsiBall(_psiPropertiesBall, damageModificator);
			Game.SpawnObject(unit.gameObject.layer, psiBallComponent);
		}
	}
}
