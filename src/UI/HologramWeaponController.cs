/*
 * Shows either a default weapon or a hologram of the first weapon that has an available bonus,
 * checked on each enable. A new model loads only when that weapon differs from the last one shown.
 * The loaded model's EffectTrigger is removed and its materials are swapped for a hologram copy
 * that keeps each albedo texture. When a loaded weapon exists, its animator's isAtBase flag is set
 * through a late-update scheduler command.
 */
using UnityEngine;
using UI.Screens.WeaponUpgrade;
using System.Linq;
using Common.Scheduler;
using ServerSide.UserInfoComponents;
using GamePlay;

namespace UI
{
	public class HologramWeaponController : MonoBehaviour
	{
		[SerializeField]
		private ScreenModelWeaponLoader _activeWeaponLoader;
		[SerializeField]
		private Material _activeWeaponMaterial;
		[SerializeField]
		private GameObject _defaultWeapon;
		[SerializeField]
		private GameObject _activeWeapon;

		private WeaponInfo _lastShownWeaponInfo;

		void OnEnable()
		{
			var sortedUpgradableWeapons = WeaponUtils.GetSortedWeaponsWithAvailableBonus();
			var anyWeaponWithBonusAvailable = sortedUpgradableWeapons.Count > 0;

			_defaultWeapon.SetActive(!anyWeaponWithBonusAvailable);
			_activeWeapon.SetActive(anyWeaponWithBonusAvailable);

			if (anyWeaponWithBonusAvailable)
			{
				var newWeapon = sortedUpgradableWeapons.First();
				// A reference comparison: the same weapon on re-enable keeps the existing model
				// and materials.
				var weaponChanged = _lastShownWeaponInfo != newWeapon;
				if (weaponChanged)
				{
					LoadNewWeapon(newWeapon);
				}
			}
			if (_activeWeaponLoader.Weapon != null)
			{
				SetIsAtBaseFlag(_activeWeaponLoader.Weapon);
			}
		}

		private void LoadNewWeapon(WeaponInfo newWeapon)
		{
			_lastShownWeaponInfo = newWeapon;
			_activeWeaponLoader.Initialize(_lastShownWeaponInfo.Item);
			// Only the first EffectTrigger found in the model's hierarchy is removed.
			var trigger = _activeWeaponLoader.WeaponTransform.GetComponentInChildren<EffectTrigger>();
			if (trigger != null)
			{
				Destroy(trigger);
			}
			SetHologrammMaterials(_activeWeaponLoader.Weapon);
		}

		private static void SetIsAtBaseFlag(Weapon loadedWeapon)
		{
			var animator = loadedWeapon.GetComponent<Animator>();
			if (animator == null)
			{
				return;
			}

			// Posted through the command stream so the bool is set in a LateUpdate pass instead of
			// directly in OnEnable.
			var action = ScheduledActionFactory.CreateCurrentFrameAction(() => animator.SetBool("isAtBase", true));
			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", action);
		}

		private void SetHologrammMaterials(Weapon loadedWeapon)
		{
			var meshRenderers = loadedWeapon.GetComponentsInChildren<MeshRenderer>();
			foreach (var renderer in meshRenderers)
			{
				// The texture is read before the swap because the new material replaces it. Each
				// renderer gets its own instantiated copy.
				var albedoTexture = renderer.material.GetTexture("_AlbedoMap");
				renderer.material = Instantiate(_activeWeaponMaterial);
				renderer.material.SetTexture("_AlbedoMap", albedoTexture);
			}
		}
	}
}
