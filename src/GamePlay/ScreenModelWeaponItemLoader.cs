/*
 * Tracks the current weapon prefab and resolves its on-screen placement from a loader component on
 * the prefab itself. That component is cached until ChangeWeapon clears it.
 */
using System;
using Tools;
using UnityEngine;

namespace GamePlay
{
    public class ScreenModelWeaponItemLoader : MonoBehaviour
    {
        [SerializeField] string prefabPath;
        private GameObject prefab;
        private ScreenModelWeaponItemLoader weaponSettings;
        [SerializeField] private ScreenModelWeaponKindSettings _settings = new ScreenModelWeaponKindSettings();

        private Func<int> _onEditHandler;
        
        public void OnEdit(Func<int> handler)
        {
            _onEditHandler = handler;
        }

        public void ChangeWeapon(string prefabPath, GameObject prefab)
        {
            this.prefabPath = prefabPath;
            this.prefab = prefab;

            // Clearing the cache makes the next GetSettings call resolve placement from the new
            // prefab.
            weaponSettings = null;
        }

        public ScreenModelWeaponKindSettings GetSettings(ScreenModelWeaponKindSettings typeSettings)
        {
            // Resolution runs only when type defaults are supplied and nothing is cached, and
            // prefab must be set by then. A prefab without the component gets one seeded from the
            // type defaults, and its values are copied into this object's own settings.
            if (typeSettings != null && weaponSettings == null)
            {
                weaponSettings = prefab.GetComponent<ScreenModelWeaponItemLoader>();
                if (weaponSettings == null)
                {
                    weaponSettings = prefab.AddComponent<ScreenModelWeaponItemLoader>();
                    weaponSettings._settings.LocalPosition = typeSettings.LocalPosition;
                    weaponSettings._settings.LocalRotation = typeSettings.LocalRotation;
                    weaponSettings._settings.LocalScale = typeSettings.LocalScale;
                }

                _settings.LocalPosition = weaponSettings._settings.LocalPosition;
                _settings.LocalRotation = weaponSettings._settings.LocalRotation;
                _settings.LocalScale = weaponSettings._settings.LocalScale;
            }

            // Returns the prefab component's settings rather than this object's copy, or null when
            // nothing is cached.
            return weaponSettings ? weaponSettings._settings : null;
        }
    }
}
