/*
 * Loads a weapon's UI prefab asynchronously by item id, then applies the weapon's common view
 * settings once the model is loaded.
 */
using ServerData;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public class WeaponModelLoader : ModelLoader
    {
        private int _weaponId;

        public void LoadWeapon(int weaponId)
        {
            // A repeated request for the same id is ignored, even while its load is still running,
            // because the id is stored before loading.
            if (_weaponId == weaponId)
            {
                return;
            }
            
            _weaponId = weaponId;
            
            var storage = Storage.GetStorage();
            Item item = storage.Items[weaponId];
            AsyncLoad(item.UiPrefab);
        }

        protected override void OnLoaded(GameObject model)
        {
            base.OnLoaded(model);

            var settings = model.GetComponent<WeaponScreenModelViewSettings>();
            
            if (settings != null)
            {
                settings.CommonSettings.Apply();
            }
        }
    }
}
