/*
 * Hides a tutorial button from the story system while the player is zoomed in. Awake records the
 * button's identifier. Zooming in clears it and zooming out restores it, and each change asks
 * StoryController to refresh its interface map so the change is picked up.
 */
namespace UI.Screens.Story {
    using Assets.Scripts.Common;

    using ServerData;

    using UnityEngine;

    using Yarx;

    [RequireComponent(typeof(TutorialButton))]
    public class StorySniperButton : MonoBehaviour {
        private CompositeDisposable _subscriptions;

        private TutorialButton _button;

        private string _defaultIdentifier;

        private void Awake() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<float, WeaponKinds>(
                    "PlayerController.ZoomIn",
                    this.OnZoomIn));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", this.OnZoomOut));
            this._button = this.GetComponent<TutorialButton>();
            // Captured once here, so any identifier set elsewhere later is overwritten by the next
            // zoom-out.
            this._defaultIdentifier = this._button.Identifier;
        }

        private void OnZoomIn(float fov, WeaponKinds kind) {
            this._button.Identifier = string.Empty;
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
        }

        private void OnZoomOut() {
            this._button.Identifier = this._defaultIdentifier;
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }
    }
}
