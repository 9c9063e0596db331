/*
 * Loads the model of whichever helicopter is published through HelicopterScreenBase's selected
 * event and sets it up for screen display. A prefab is loaded only when the selected id differs
 * from the last one loaded. The subscription exists only between OnEnable and OnDisable, so
 * selections made while the loader is disabled are not received.
 */
using ServerData;
using UnityEngine;
using Yarx.Subjects;

namespace UI.Screens.Helicopters
{
    public class HelicopterScreenModelLoader : ModelLoader
    {
        private System.IDisposable  _helicopterSubscription;
        private int _loadedHelicopterId = 0;

        protected override void OnEnable()
        {
            base.OnEnable();
            _helicopterSubscription = CommandsStreams.Main.Subscribe<Helicopter>(HelicopterScreenBase.EVENT_HELICOPTER_SELECTED,
                OnHelicopterSelected);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _helicopterSubscription);
        }

        private void OnHelicopterSelected(Helicopter helicopterItem)
        {
            if (_loadedHelicopterId != helicopterItem.Id)
            {
                _loadedHelicopterId = helicopterItem.Id;
                SyncLoad(helicopterItem.Prefab);
            }
        }

        protected override void OnLoaded(GameObject model)
        {
            if (Anchor != null)
            {
                // Passing false keeps the model's local position, rotation and scale, which now
                // count relative to the anchor.
                model.transform.SetParent(Anchor, false);
            }

            var helicopterViewSettings = Assets.Scripts.Common.Utils.GetComponentAlways<HelicopterModelViewSettings>(model);
            helicopterViewSettings.ScreenModelSettings.Apply();

            var animator = model.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("isScreen");
                // Keeping the controller state lets the state reached through "isScreen" survive
                // the model being disabled and enabled again.
                animator.keepAnimatorControllerStateOnDisable = true;
            }

            SetAnchor(model);
        }
    }
}
