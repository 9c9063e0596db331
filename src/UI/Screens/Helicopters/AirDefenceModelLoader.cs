/*
 * Loads and shows the 3D model for an air defence entry. The entry comes from AirDefenceProvider
 * on Start when _shouldLoadOnStart is set, and, while the component is enabled, from each
 * "AirDefenceScreen.OnSelect" event. A model loads only when the entry's Id differs from the last
 * one loaded. The lowpoly or full prefab is chosen by a serialized flag. Once loaded, the model
 * gets the view settings picked by _settingsType, goes under Anchor, and is passed to SetAnchor.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public class AirDefenceModelLoader : ModelLoader
    {
        public enum SettingsType
        {
            UpgradeOrOffer,
            BaseDefence,
            None
        }

        [SerializeField]
        private bool _shouldUseLowpoly;
        [SerializeField]
        private bool _shouldLoadOnStart;
        [SerializeField]
        private SettingsType _settingsType = SettingsType.None;

        private IDisposable _helicopterSubscription;
        /// <summary>
        /// Id of the entry most recently requested. It is set to -1 after a null selection so that
        /// the next entry reloads whatever its Id.
        /// </summary>
        private int _loadedHelicopterId;

        // Unity lifecycle
        private void Start()
        {
            if (_shouldLoadOnStart)
            {
                var provider = new AirDefenceProvider();
                OnHelicopterSelected(provider.GetCurrent());
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _helicopterSubscription = CommandsStreams.Main.Subscribe<ServerData.AirDefense>("AirDefenceScreen.OnSelect", OnHelicopterSelected);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Utils.DisposeAndSetNull(ref _helicopterSubscription);
        }

        private void OnHelicopterSelected(ServerData.AirDefense helicopterItem)
        {
            if (helicopterItem == null)
            {
                // A null selection removes the shown model rather than keeping a stale one.
                DestroyModel();
                _loadedHelicopterId = -1;
                return;
            }

            // The screen publishes the selection on every refresh, so without this check the same
            // prefab would load again each time.
            if (_loadedHelicopterId != helicopterItem.Id)
            {
                _loadedHelicopterId = helicopterItem.Id;

                SyncLoad(_shouldUseLowpoly ? helicopterItem.LowpolyPrefab : helicopterItem.Prefab);
            }
        }

        protected override void OnLoaded(GameObject model)
        {
            ApplyModelSettings(model);

            if (Anchor != null)
            {
                // Passing false keeps the model's local position, rotation and scale relative to
                // Anchor instead of its world placement.
                model.transform.SetParent(Anchor, false);
            }

            SetAnchor(model);
        }

        private void ApplyModelSettings(GameObject model)
        {
            var viewSettings = model.GetComponentAlways<AirDefenceModelViewSettings>();
            // None leaves the model as the prefab has it. An enum value outside the three listed
            // throws.
            switch (_settingsType)
            {
                case SettingsType.UpgradeOrOffer:
                    viewSettings.UpgradeSettings.Apply();
                    break;
                case SettingsType.BaseDefence:
                    viewSettings.BaseDefenceSettings.Apply();
                    break;
                case SettingsType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
