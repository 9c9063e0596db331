/*
 * Polls touches every frame to detect a two-finger pinch. It publishes start and end commands when
 * the pinching state flips, and a ratio command each frame in between.
 */
using UnityEngine;

namespace UI
{
    public class TouchPinchBroadcaster : MonoBehaviour
    {
        public const string EVENT_PINCH_START = "TouchPinchBroadcaster.eventPinchStart";
        public const string EVENT_PINCH_UPDATE = "TouchPinchBroadcaster.eventPinchUpdate";
        public const string EVENT_PINCH_END = "TouchPinchBroadcaster.eventPinchEnd";
        
        private float _initialPinchDelta;
        private bool _isPinching;

        /// <summary>
        /// The setter publishes only on a real change, so repeated assignments in Update send no
        /// duplicate start or end commands.
        /// </summary>
        public bool IsPinching { 
            get => _isPinching;
            private set {
                if (_isPinching != value) {
                    _isPinching = value;
                    CommandsStreams.Main.OnNext(_isPinching ? EVENT_PINCH_START : EVENT_PINCH_END);
                }
            }
        }

        private void Update() {
            IsPinching = IsPinching ? UpdatePinch() : CheckPinchStart();
        }

        private bool CheckPinchStart() {
            if (Input.touchCount == 2) {
                // The squared distance is stored to avoid a square root, so the published ratio is
                // squared too.
                _initialPinchDelta = (Input.GetTouch(0).position - Input.GetTouch(1).position).sqrMagnitude;
                return true;
            }

            return false;
        }

        private bool UpdatePinch() {
            if (Input.touchCount == 2) {
                var newPinchDelta = (Input.GetTouch(0).position - Input.GetTouch(1).position).sqrMagnitude;
                // This is the starting squared distance divided by the current one. Fingers 100
                // apart that move to 200 apart give 10000/40000 = 0.25, so spreading the fingers
                // yields values below 1.
                CommandsStreams.Main.OnNext(EVENT_PINCH_UPDATE, _initialPinchDelta / newPinchDelta);
                return true;
            }

            return false;
        }
    }
}
