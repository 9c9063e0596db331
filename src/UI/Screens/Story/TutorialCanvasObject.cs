/*
 * Makes an object findable by tutorial code. While enabled, it answers the EVENT_GET broadcast by
 * passing itself to the callback. Disabling it disposes the subscription, so it stops answering.
 */
namespace UI.Screens.Story {
    using System;

    using Assets.Scripts.Common;

    using UI.Screens.BaseMission;

    using UnityEngine;

    using Yarx;

    public class TutorialCanvasObject : MonoBehaviour {
        public string Identifier;

        public const string EVENT_GET = "TutorialCanvasObject.EventGet";

        private CompositeDisposable _subscriptions;

        private void OnEnable() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<Action<TutorialCanvasObject>>(
                    EVENT_GET,
                    this.OnEventGet));
        }

        /// <summary>
        /// Unlike TutorialButton there is no activeInHierarchy check; the subscription made in
        /// OnEnable and disposed in OnDisable limits answers to enabled instances.
        /// </summary>
        private void OnEventGet(Action<TutorialCanvasObject> callback) { callback(this); }

        private void OnDisable() { Utils.DisposeAndSetNull(ref this._subscriptions); }
    }
}
