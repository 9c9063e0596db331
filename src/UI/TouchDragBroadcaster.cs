/*
 * Turns Unity pointer callbacks on this object into named commands on the main command stream, and
 * tags pointer-down and drag commands with the inspector-set Type. One flag tracks whether a
 * one-finger drag is active. Drag and end commands go out only after a begin was accepted, and a
 * second finger ends the drag.
 */
using UnityEngine.EventSystems;

namespace UI
{
    public class TouchDragBroadcaster : EventTrigger
    {
        public const string EVENT_TOUCH_DRAG_BEGIN = "touchDragBroadcaster.touchDragBegin";
        public const string EVENT_TOUCH_DRAG = "touchDragBroadcaster.touchDrag";
        public const string EVENT_TOUCH_DRAG_END = "touchDragBroadcaster.touchDragEnd";
        public const string EVENT_POINTER_DOWN = "TouchDragBroadcaster.EventPointerDown";
        public const string EVENT_CLICK = "TouchDragBroadcaster.EventClick";
        public const string EVENT_DOUBLE_TAP = "TouchDragBroadcaster.EventDoubleTap";
        
        /// <summary>
        /// Two clicks whose clickTime values differ by less than this many seconds count as a
        /// double tap.
        /// </summary>
        private const float DOUBLE_CLICK_TIME_RANGE = 0.2f;

        public enum TypeE {
            All,
            Blake,
            Companion
        }

        public TypeE Type;
        
        private bool _isDragging;
        private double _lastClickTime;


        /// <summary>
        /// Clearing the flag stops drag commands after the object is re-enabled. No end command is
        /// sent here.
        /// </summary>
        private void OnDisable() {
            _isDragging = false;
        }
        
        public override void OnPointerDown(PointerEventData eventData) {
            base.OnPointerDown(eventData);
            CommandsStreams.Main.OnNext(EVENT_POINTER_DOWN, eventData, Type);
        }

        public override void OnPointerClick(PointerEventData eventData) {
            CommandsStreams.Main.OnNext(EVENT_CLICK, eventData);
            // Every click publishes a click command first. For example, clicks at 5.00 and 5.15
            // differ by 0.15, which is below 0.2, so they make a double tap.
            var isDoubleTap = eventData.clickTime - _lastClickTime < DOUBLE_CLICK_TIME_RANGE;
            if (isDoubleTap) {
                CommandsStreams.Main.OnNext(EVENT_DOUBLE_TAP, eventData);
                // Resetting to int.MinValue stops a third quick click from pairing with the second
                // as another double tap.
                _lastClickTime = int.MinValue;
            }
            else {
                _lastClickTime = eventData.clickTime;
            }
        }

        public override void OnBeginDrag(PointerEventData eventData) {
            // With two or more touches no drag starts, and a drag already running is closed with
            // an end command.
            if (UnityEngine.Input.touchCount < 2) {
                _isDragging = true;
                CommandsStreams.Main.OnNext(EVENT_TOUCH_DRAG_BEGIN, eventData, Type);
            }
            else {
                if (_isDragging) {
                    StopDrag(eventData);
                }
            }
        }

        public override void OnDrag(PointerEventData eventData) {
            if (_isDragging) {
                CommandsStreams.Main.OnNext(EVENT_TOUCH_DRAG, eventData, Type);
            }
        }

        public override void OnEndDrag(PointerEventData eventData) {
            if (_isDragging) {
                StopDrag(eventData);
            }
        }

        private void StopDrag(PointerEventData eventData) {
            _isDragging = false;
            CommandsStreams.Main.OnNext(EVENT_TOUCH_DRAG_END, eventData, Type);
        }
    }
}
