/*
 * Loads a player model built on an armor's base prefab through the BotModelLoader base and fits a
 * weapon to it. Load compares the requested ids with the last ones. The same armor and weapon does
 * nothing. The same armor with a new weapon only swaps the weapon. A new armor stores the ids and
 * the callback and starts an async load. OnBotLoaded then parents the model, hands the stored
 * weapon item to a weapon loader and invokes the stored callback.
 */
using System;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class CustomPlayerLoader : BotModelLoader
    {
        [SerializeField] private ScreenModelWeaponLoader _weaponLoader;

        private Item _weaponItem;
        private Action<GameObject> _callback;
        private int _armorId = int.MinValue, _weaponId;
        private GameObject _model;

        public void Load(int armorId, int weaponId, Action<GameObject> callback)
        {
            var storage = Storage.GetStorage();

            // The armor id starts unset, so a first call always takes the model load path.
            if (_armorId == armorId)
            {
                if (weaponId == _weaponId)
                {
                    return;
                }

                _weaponId = weaponId;
                // On this path the callback passed in is neither stored nor invoked.
                ChangeWeapon(storage.Items[weaponId]);
                return;
            }

            // The ids are stored before the -1 check, so Load(-1, 5, cb) logs once and an
            // identical second call returns quietly at the equality check.
            _weaponId = weaponId;
            _armorId = armorId;
            _callback = callback;

            // An armor id of -1 logs an error and starts no load, so the callback is never
            // invoked.
            if (armorId == -1)
            {
                Debug.LogError("Cant find armor");
                return;
            }

            var armor = storage.Items[armorId];
            _weaponItem = storage.Items[weaponId];

            var armorType = armor.TypeAsArmor();
            AsyncLoad(armorType.GetBaseArmorPrefab());
        }

        public void ChangeWeapon(Item weapon)
        {
            _weaponItem = weapon;

            // Prefers a weapon loader inside the loaded model and falls back to the serialized
            // one; before the model is loaded the weapon is only stored for OnBotLoaded.
            if (_model == null)
            {
                return;
            }
            var weaponLoader = _model.GetComponentInChildren<ScreenModelWeaponLoader>() ?? _weaponLoader;
            // Once a model exists the weapon is applied at once; otherwise OnBotLoaded applies it
            // from _weaponItem.
            weaponLoader.Initialize(_weaponItem);
        }

        protected override void OnBotLoaded(GameObject model)
        {
            _model = model;

            var handsIKController = model.GetComponentAlways<BlakeHandsIKController>();
            // With worldPositionStays false the model keeps its local position, rotation and
            // scale, now relative to this loader.
            model.transform.SetParent(transform, false);

            var weaponLoader = _model.GetComponentInChildren<ScreenModelWeaponLoader>() ?? _weaponLoader;
            weaponLoader.Initialize(_weaponItem);

            // Only the callback from the last Load that changed the armor is invoked.
            _callback.SafeInvoke(model);
        }
    }
}
