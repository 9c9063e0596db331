/*
 * Shows the co-op partner's model, Blake, on a screen. The armor picks the model prefab, the
 * weapon is loaded onto the model, and a hologram effect is switched on for some co-op states.
 * While a co-op session is upcoming, the partner's armor and live weapon id are used; otherwise
 * defaults come from the storage settings. The model is reused while the armor id stays the same
 * and is hidden by disabling its renderers; it is destroyed and reloaded only when the armor
 * changes.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.CompanionsProfile;
using UnityEngine;
using GamePlay;

namespace UI
{
	public class CoopScreenModelController
	{
        /// <summary>
        /// -1 marks that no model has been built yet.
        /// </summary>
        private int _lastShownArmorId = -1;

		private Yarx.CompositeDisposable _subscriptions;
		private GameObject _coopBlake;
	    private readonly HologrammEffectController _hologrammEffectController;

	    public CoopScreenModelController(GameObject effect, Material hologramMaterial)
        {
            _hologrammEffectController = new HologrammEffectController(effect, hologramMaterial);
	    }

        public void ShowBlake(Transform parent, CoopController.CoopState coopState)
        {
            var storage = Storage.GetStorage();
            var coopInfo = UserInfo.GetUserInfo().CoopInformation;
            var allyInfo = GetAllyInfo(coopInfo);
            var armorId = allyInfo != null ? allyInfo.ArmorId : storage.Settings.HologramBlakeDefaultArmor.Id;
            
            // Must run before ShowWeapon, because LoadWeapon returns early while no model exists.
            ShowBlakeAndArmor(parent, armorId);
            ShowWeapon(allyInfo, storage);
            
            // The hologram look is off only while waiting for the ally or while the ally is
            // preparing.
            var shouldShowHologram = coopState != CoopController.CoopState.Waiting && coopState != CoopController.CoopState.AllyPrepare;
            _hologrammEffectController.SetHologramMode(shouldShowHologram, _coopBlake);
        }

        void ShowBlakeAndArmor(Transform parent, int newArmorId)
        {
            // ShowPreviousBlake runs only when the armor id is unchanged; if it finds no model, a
            // new one is built anyway.
            if (newArmorId != _lastShownArmorId || !ShowPreviousBlake())
            {
                CreateNewBlake(parent, newArmorId);
            }
        }

        static AnotherUser GetAllyInfo(CoopInfo coopInfo)
        {
            var startTime = coopInfo.StartTime.CurrentValue.CreateFromUnixTime();
            var isUpcoming = startTime > TimeManager.Get().Now;
            // Once the start time has passed, no partner data is used and ShowBlake falls back to
            // the defaults.
            if (!isUpcoming)
            {
                return null;
            }
            // A host gets Ally; anyone else gets User.
            return coopInfo.IsHost ? coopInfo.Ally : coopInfo.User;
        }

        void ShowWeapon(AnotherUser allyInfo, Storage storage)
        {
            if (allyInfo != null)
            {
                // The previous weapon subscription is dropped so that only the current ally's
                // weapon changes reach LoadWeapon.
                Utils.DisposeAndSetNull(ref _subscriptions);
                _subscriptions = new Yarx.CompositeDisposable
                {
                    allyInfo.WeaponId.Subscribe(LoadWeapon)
                };
            }
            else
            {
                LoadWeapon(storage.Settings.HologramBlakeDefaultWeapon.Id);
            }
        }

        void CreateNewBlake(Transform parent, int newArmorId)
        {
            DestroyBlake();
            var storage = Storage.GetStorage();
            var armor = storage.Items[newArmorId].TypeAsArmor();
            var blakePrefab = Resources.Load<GameObject>(armor.GetBaseArmorPrefab());
            _coopBlake = Object.Instantiate(blakePrefab, parent, false);
            _coopBlake.GetComponentAlways<CompanionAtBase>();
            // Recorded so that a later ShowBlake with the same armor reuses this model.
            _lastShownArmorId = newArmorId;
        }

	    private void LoadWeapon(int weaponId)
	    {
	        if (_coopBlake == null)
	        {
	            return;
	        }
	        
	        var items = Storage.GetStorage().Items;
	        var weapon = items.GetValue(weaponId);
	        var modelWeaponLoader = _coopBlake.GetComponentAlways<ScreenModelWeaponLoader>();
	        modelWeaponLoader.Initialize(weapon);
	    }

        void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void HideBlake()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            if (_coopBlake == null)
            {
                return;
            }
            _hologrammEffectController.SetHologramMode(false, _coopBlake);
            // The model stays in the scene with its renderers off, so ShowPreviousBlake can show
            // it again without reloading.
            _coopBlake.ForEachChild<Renderer>(childRenderer =>
            {
                childRenderer.enabled = false;
            });
        }

	    public bool ShowPreviousBlake()
	    {
            if (_coopBlake == null)
            {
                return false;
            }
	        _coopBlake.ForEachChild<Renderer>(childRenderer =>
	        {
	            childRenderer.enabled = true;
	        });
	        return true;
	    }

        void DestroyBlake()
        {
            if (_coopBlake == null)
            {
                return;
            }
            _hologrammEffectController.OnDestroyBlake();
            Object.Destroy(_coopBlake.gameObject);
            // Frees assets left unreferenced once the old model is gone, such as those loaded for
            // the previous armor.
            Resources.UnloadUnusedAssets();
            _coopBlake = null;
        }
    }
}
