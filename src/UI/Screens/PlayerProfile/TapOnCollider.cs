/*
 * Opens the configured screen when this object's collider is clicked, unless base touch has been
 * turned off.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.PlayerProfile
{
    public class TapOnCollider : MonoBehaviour
    {
        public ScreenType Screen;
        private CompositeDisposable _subscriptions;

        public bool Disable { get; set; }

        private void Awake()
        {
            Disable = false;
        }
        /// <summary>
        /// The subscription is created on each enable and disposed on disable. A false setBaseTouch
        /// command blocks taps until a true one arrives, and that state carries over across
        /// enables.
        /// </summary>
        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("BaseCameraController.setBaseTouch", OnSetBaseTouch));
        }

        private void OnSetBaseTouch(bool value)
        {
            Disable = !value;
        }

        public void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnMouseDown()
        {
            if(Disable) return;
            CommandsStreams.Main.OnNext("UIManager.openScreen", Screen, true);
        }
    }
}
