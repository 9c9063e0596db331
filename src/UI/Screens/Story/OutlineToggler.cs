/*
 * Keeps a set of scene objects highlighted while this component is enabled. OnEnable applies the
 * enable value to every target and subscribes to two command-stream events, and each of those
 * handlers just reapplies that value. OnDisable applies the disable value and disposes the
 * subscriptions, so the handlers are live only between those two calls.
 */
namespace UI.Screens.Story {
    using System;
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using UnityEngine;

    using Yarx;

    public class OutlineToggler : MonoBehaviour {
        [SerializeField]
        private List<GameObject> _targets;

        /// <summary>
        /// Value written on disable; left unset it is 0, while the enable value defaults to 2. Both
        /// are passed unchanged to the SetHighlightEffect extension.
        /// </summary>
        [SerializeField]
        private int _disableValue;

        [SerializeField]
        private int _enableValue = 2;

        private CompositeDisposable _subscriptions;

        private void OnEnable() {
            this.SetHighlightEffect(this._enableValue);
            this._subscriptions = new CompositeDisposable {
                                                              CommandsStreams.Main.Subscribe<bool>(
                                                                  "OutlineEffect.SwitchOutline",
                                                                  this.SwitchOutline),
                                                              CommandsStreams.Main.Subscribe<GameObject>(
                                                                  "PlayerModelLoader.playerModelLoaded",
                                                                  this.OnPlayerModelLoaded)
                                                          };
        }

        /// <summary>
        /// The flag is not read: a SwitchOutline command reapplies the enable value whether it
        /// carries true or false.
        /// </summary>
        private void SwitchOutline(bool enableBestOutline) { this.SetHighlightEffect(this._enableValue); }

        private void OnDisable() {
            this.SetHighlightEffect(this._disableValue);
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        private void OnPlayerModelLoaded(GameObject blake) { this.SetHighlightEffect(this._enableValue); }

        private void SetHighlightEffect(int value) {
            if (this._targets.Count == 0) {
                return;
            }
            foreach (GameObject target in this._targets) {
                target.SetHighlightEffect(value);
            }
        }
    }
}
