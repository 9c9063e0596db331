/*
 * Shows a character model under a given transform for coop and duel screens. It uses the ally's
 * armor and weapon when a coop request's start time is still ahead, and the settings' hologram
 * defaults otherwise. A single model is kept: it is reused while the armor id stays the same and
 * recreated when it changes. The weapon follows the ally's WeaponId subscription, and hologram
 * mode depends on partner readiness and on whether the mode is PVP. HideBlake only disables
 * renderers, so ShowPreviousBlake can reveal the same model again.
 */
using Assets.Scripts.Common;
using Network;
using ResourceManagment;
using UI.Screens;
using UI.Screens.FightPrepare.Coop;
using Yarx;
using Yarx.Extentions;

namespace UI {
    using GamePlay;
    using ServerData;
    using ServerSide;
    using ServerSide.UserInfoComponents;
    using UI.Screens.CompanionsProfile;
    using UnityEngine;
    using static UI.Screens.FightPrepare.Coop.CoopController;

    public class BlakeScreenModelController
    {
        
        /// <summary>
        /// Starts at -1; it is compared with the new armor id to decide whether the current model
        /// can be reused.
        /// </summary>
        private int _lastShownArmorId = -1;
        private CompositeDisposable _subscriptions;
        private GameObject _coopBlake;
        private readonly HologrammEffectController _hologrammEffectController;

        public BlakeScreenModelController(GameObject effect, Material hologramMaterial, GameObject duelEffect, Material duelHologramMaterial)
        {
            _hologrammEffectController = new HologrammEffectController(effect, hologramMaterial, duelEffect, duelHologramMaterial);
        }
        public void ShowBlake(UnityEngine.Transform parent, CoopState coopState, GameMode gameMode)
        {
            Storage storage = Storage.GetStorage();
            CoopInfo coopInfo = UserInfo.GetUserInfo().CoopInformation;

            AnotherUser allyInfo = GetAllyInfo(coopInfo);

            int newArmorId = allyInfo != null ? allyInfo.ArmorId : storage.Settings.HologramBlakeDefaultArmor.Id;

            ShowBlakeAndArmor(parent, newArmorId);

            ShowWeapon(allyInfo, storage);

            bool isDuel = gameMode == GameMode.PVP;

            // The partner counts as ready in every state except Waiting and AllyPrepare.
            bool isPartnerReady = coopState != CoopState.Waiting && coopState != CoopState.AllyPrepare;
            _hologrammEffectController.SetHologramMode(isPartnerReady, _coopBlake, isDuel);

            if (_coopBlake != null)
            {
                // Passing false keeps the model's local position, rotation and scale under the new
                // parent.
                _coopBlake.transform.SetParent(parent, false);
            }
        }

        private void ShowBlakeAndArmor(Transform parent, int newArmorId)
        {
            // ShowPreviousBlake runs only when the armor id matches; if it finds no model, a new
            // one is created anyway.
            if (newArmorId != _lastShownArmorId || !ShowPreviousBlake())
            {
                CreateNewBlake(parent, newArmorId);
            }
        }

        private static AnotherUser GetAllyInfo(CoopInfo coopInfo)
        {
            var coopTime = Utils.CreateFromUnixTime(coopInfo.StartTime.CurrentValue);
            // A request counts only while its start time is later than now; otherwise null sends
            // callers to the defaults.
            bool coopRequest = coopTime > TimeManager.Get().Now;
            if (!coopRequest)
            {
                return null;
            }

            // The host takes the partner from Ally, the other side from User.
            return coopInfo.IsHost ? coopInfo.Ally : coopInfo.User;
        }

        private void ShowWeapon(AnotherUser allyInfo, Storage storage)
        {
            if (allyInfo != null)
            {
                // Ends the previous ally's weapon subscription before following the new ally's
                // WeaponId.
                _subscriptions.DisposeAndSetNull();
                _subscriptions = new CompositeDisposable
                {
                    allyInfo.WeaponId.Subscribe(LoadWeapon)
                };
            }
            else
            {
                LoadWeapon(storage.Settings.HologramBlakeDefaultWeapon.Id);
            }
        }

        private void CreateNewBlake(Transform parent, int newArmorId)
        {
            // Any old model is destroyed first, and unused assets are unloaded with it.
            DestroyBlake();

            var storage = Storage.GetStorage();
            var armor = storage.Items[newArmorId].TypeAsArmor();
            var coopBlakePrefab = armor.GetBaseArmorPrefab().LoadResource(false);
            _coopBlake = Object.Instantiate(coopBlakePrefab, parent, false);
            _coopBlake.GetComponentAlways<CompanionAtBase>();

            _lastShownArmorId = newArmorId;
        }

        private void LoadWeapon(int weaponId)
        {
            // With no model there is nothing to arm, so the weapon id is ignored.
            if (_coopBlake == null)
            {
                return;
            }

            Storage storage = Storage.GetStorage();
            Item weapon = storage.Items.GetValue(weaponId);
            _coopBlake.GetComponentAlways<ScreenModelWeaponLoader>().Initialize(weapon);
        }

        private void OnDestroy()
        {
            _subscriptions.DisposeAndSetNull();
        }

        public void HideBlake()
        {
            _subscriptions.DisposeAndSetNull();
            if (_coopBlake == null)
            {
                return;
            }
            // Hologram mode is switched off before the renderers are hidden.
            _hologrammEffectController.SetHologramMode(false, _coopBlake, false);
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

        private void DestroyBlake()
        {
            if (_coopBlake == null)
            {
                return;
            }

            _hologrammEffectController.OnDestroyBlake();
            Object.Destroy(_coopBlake.gameObject);
            // Asks Unity to free assets that nothing references any more, such as those of the
            // destroyed model.
            Resources.UnloadUnusedAssets();
            _coopBlake = null;
        }
    }
}
