/*
 * Base for components that hide something while the console's video mode is on. Awake resolves the
 * object to act on and subscribes to video-mode changes. Each change reaches the subclass's
 * SetVideoState, with true meaning video mode is on. The subscription is disposed in OnDestroy.
 */
using Assets.Scripts.Common;
using UI;
using UnityEngine;
using Yarx;

namespace GamePlay.VideoMode
{
    public abstract class VideoModeMonoBehaviourDisabler<T> : MonoBehaviour where T : class
    {
        [SerializeField]
        protected T _disablingObject;

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            GetDisablingObject();
            _subscriptions = new CompositeDisposable(
                ConsoleManager.VideoModeEnabled.Subscribe(OnVideoModeStateChange)
            );
        }

        private void OnEnable()
        {
            // While OnEnable runs its GameObject is active, so this check passes only when video
            // mode is on, and the hiding is applied again.
            if (gameObject.activeSelf == ConsoleManager.VideoModeEnabled.CurrentValue)
            {
                OnVideoModeStateChange(ConsoleManager.VideoModeEnabled.CurrentValue);
            }
        }

        protected virtual void GetDisablingObject()
        {
            // The default looks up a T on this GameObject, replacing any inspector reference.
            _disablingObject = gameObject.GetComponent<T>();
        }

        private void OnVideoModeStateChange(bool isEnable)
        {
            // State changes are skipped while no target object has been resolved.
            if (_disablingObject == null)
            {
                return;
            }

            SetVideoState(isEnable);
        }

        protected abstract void SetVideoState(bool isEnable);

        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
