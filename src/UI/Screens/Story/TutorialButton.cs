/*
 * Exposes a UI control to the tutorial system under an identifier and a target rect, and reports
 * presses to whatever Listener is set. Instances are discovered by broadcast and answer only while
 * active in the hierarchy. Start wires presses to a PointerDown EventTrigger entry if one exists,
 * else to Button.onClick. A button identified as FireButton also reports every half second while
 * fire is held.
 */
namespace UI.Screens.Story {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using UI.Screens.Common;
    using UI.Screens.Dialog;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    using Yarx;

    [DisallowMultipleComponent]
    public class TutorialButton : MonoBehaviour {
        public const string EVENT_GET_TUTORIAL_BUTTON = "TutorialButton.EventGetTutorialButton";

        public float Scale = 1;

        [SerializeField]
        private string _identifier;

        [SerializeField]
        private RectTransform _target;

        public TutorialHighlightButtonWrapper.SideE ForceArrowSide;

        public Action<string> Listener;

        private CompositeDisposable _subscriptions;

        public string Identifier {
            get { return this._identifier; }
            set {
                this._identifier = value;
            }
        }

        public RectTransform Target { get { return this._target; } }

        private void Awake() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<Action<TutorialButton>>(
                    EVENT_GET_TUTORIAL_BUTTON,
                    this.OnGetTutorialButton));
            // Checked once in Awake against the serialized value, so setting Identifier to
            // FireButton later does not add the fire-state subscription.
            if (this.Identifier == "FireButton") {
                this._subscriptions.Add(
                    CommandsStreams.Main.Subscribe<bool>(
                        "PlayerController.fireButtonStateChange", 
                        this.OnFireButtonStateChange));
            }
        }

        private void OnFireButtonStateChange(bool pressed) {
            if (pressed) {
                this.StartCoroutine(this.SendPeriodicEvents());
            } else {
                // StopAllCoroutines stops every coroutine on this behaviour, which ends the
                // periodic loop on release.
                this.StopAllCoroutines();
            }
        }

        private IEnumerator SendPeriodicEvents() {
            // Runs until stopped: it reports immediately, then every 0.5 seconds, so a 1.2-second
            // hold reports at 0, 0.5 and 1.0 seconds.
            while (true) {
                this.InvokeListener();
                yield return new WaitForSeconds(0.5f);
            }
        }

        private void OnGetTutorialButton(Action<TutorialButton> callback) {
            if (this.gameObject.activeInHierarchy) {
                callback(this);
            }
        }

        /// <summary>
        /// Returns the buttons that answered during the broadcast, that is, those active in the
        /// hierarchy.
        /// </summary>
        public static List<TutorialButton> GetAllTutorialButtons() {
            List<TutorialButton> all = new List<TutorialButton>();
            CommandsStreams.Main.OnNext<Action<TutorialButton>>(
                EVENT_GET_TUTORIAL_BUTTON,
                (locker) => { all.Add(locker); });
            return all;
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        public void OnClick() {
        }

        private void InvokeListener() { this.Listener.SafeInvoke(this.Identifier); }

        private void Start() {
            List<TutorialButton> buttons =
                new List<TutorialButton>(this.GetComponents<TutorialButton>());
            // Disables every other TutorialButton component on the same object, leaving this one
            // as the only enabled instance.
            if (buttons.Count > 1) {
                buttons.FindAll(item => item != this).ForEach(button => button.enabled = false);
            }

            EventTrigger eventTrigger = this.GetComponent<EventTrigger>();
            // The EventTrigger takes precedence, and the Button is wired only when no EventTrigger
            // exists, so Start never hooks a press through both.
            if (eventTrigger != null) {
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
                entry.callback.AddListener(eventData => this.InvokeListener());
                eventTrigger.triggers.Add(entry);
            } else {
                Button button = this.GetComponent<Button>();
                if (button != null) {
                    button.onClick.AddListener(this.InvokeListener);
                }
            }
        }
    }
}
