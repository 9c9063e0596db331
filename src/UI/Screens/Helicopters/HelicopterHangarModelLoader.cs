/*
 * Loads the user's current helicopter prefab into the hangar view when the component is enabled
 * and the helicopter id differs from the last one loaded. An upgrade event on the main stream sets
 * a flag, and the next loaded model then plays its "landing" trigger once. The subscription lives
 * from Awake to OnDestroy, so upgrades published while the component is disabled are still
 * recorded.
 */
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Helicopters
{
    public class HelicopterHangarModelLoader : ModelLoader
    {
        private CompositeDisposable _subscriptions;
        private bool _isUpgraded;
        /// <summary>
        /// Id of the last requested prefab, or -1 before any load.
        /// </summary>
        private int _lastHelicopterId = -1;
        
        public void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("HelicopterUpgradeFx.OnUpgrade", OnUpgrade)
            };
        }

        private void OnEnable()
        {
            ServerData.Helicopter helicopter = HelicopterUtils.GetUserHelicopter();
            if (helicopter != null && _lastHelicopterId != helicopter.Id)
            {
                _lastHelicopterId = helicopter.Id;
                SyncLoad(helicopter.Prefab);
            }
        }

        private void OnUpgrade()
        {
            _isUpgraded = true;
        }
        
        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        protected override void OnLoaded(GameObject model)
        {
            var helicopterViewSettings = Assets.Scripts.Common.Utils.GetComponentAlways<HelicopterModelViewSettings>(model);
            helicopterViewSettings.HangarModelSettings.Apply();

            SetAnchor(model);
            
            Assets.Scripts.Common.Utils.SetHighlightEffect(model, 1);
            
            var animator = model.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;

                if (_isUpgraded)
                {
                    animator.SetTrigger("landing");
                    // The flag is cleared only when the model has an animator, so otherwise it
                    // carries over to the next loaded model.
                    _isUpgraded = false;
                }
            }
        }
    }
}
