/*
 * Shows the 3D model of the enemy unit selected in the list, using the BotModelLoader base to load
 * it. While enabled, it listens for the selection event and passes the unit to ShowModel. Enabling
 * also looks up the screen model camera once and reapplies OnLoaded to an already loaded model.
 * OnLoaded sets an animator parameter on the terror info screen, applies the model's own view and
 * camera settings when present, and anchors it.
 */
using UnityEngine;
using ServerData;
using UI.Screens.PsiCapsule;
using Common.AnimationUtils;
using UI.Screens.Common;
using Yarx;
using Assets.Scripts.Common;

namespace UI.Screens.FightPrepare
{
    public class EnemyModelLoader : BotModelLoader
    {
        private const string ANIMATOR_PARAMETER_INTERFACE_NAME = "interface";
        private const int ANIMATOR_PARAMETER_INTERFACE_VALUE = 0;
        
        private CompositeDisposable _subscriptions;
        private Camera _camera;

        protected override void OnEnable()
        {
            base.OnEnable();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Units>("EnemyItem.Selected",
                    unit => { ShowModel(unit);})

            };

            if (_camera == null)
            {
                // The camera is looked up only once and kept across later enables.
                _camera = FindObjectOfType<ScreenModelView>().Camera;
            }
            if (_loadedObject != null)
            {
                // A model kept from before the disable gets its settings and anchor applied again.
                OnLoaded(_loadedObject);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected override void OnLoaded(GameObject model)
        {
            // Only models with an Animator, and only when the terror info screen is on top, get
            // the interface parameter.
            if (UIManager.GetTopScreen() == ScreenType.TerrorInfo && model.GetComponent<Animator>())
            {
                var initializer = model.GetComponentAlways<MecanimAnimatorInitializer>();
                initializer.IntParameters.Add(ANIMATOR_PARAMETER_INTERFACE_NAME, ANIMATOR_PARAMETER_INTERFACE_VALUE);
                initializer.ApplyParameters();
            }

            var enemyModelSettings = model.GetComponent<PsiCapsuleModelViewSettings>();
            // Models without these settings are only anchored and leave the camera as it is.
            if (enemyModelSettings != null)
            {
                enemyModelSettings.ScreenModelSettings.Apply();
                enemyModelSettings.ScreenModelSettings.CameraSettings.ApplyToCamera(_camera);
            }
            
            SetAnchor(model);
        }
    }
}
