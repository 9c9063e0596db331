/*
 * Pans a target transform up and down from touch drags and snaps it back to a default local
 * position on double tap. OnEnable subscribes to the drag and double-tap broadcasts and can reset
 * the position, and OnDisable disposes those subscriptions. When a PinchScale sits on this object
 * or a child, drag speed grows with the current zoom, and an optional VerticalPanRestrictor clamps
 * the vertical position to bounds that widen as the zoom rises.
 */
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Yarx;

namespace GamePlay
{
    public partial class VerticalPan : MonoBehaviour
    {
        private Vector3 _defaultPosition;

        [SerializeField]
        private Transform _panObject;

        [SerializeField]
        private bool _resetPositionOnEnable;

        /// <summary>
        /// Multiplier on the pointer's vertical delta, in local units per pixel of drag.
        /// </summary>
        [SerializeField]
        private float _sensitivity = 0.3f;

        [SerializeField]
        private float _pinchSensitivity = 1.0f;

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Never read in the code shown.
        /// </summary>
        private float _prevDragBeginTime;

        public Transform PanObject
        {
            get { return _panObject; }
        }

        public Vector3 DefaultPosition
        {
            get { return _defaultPosition; }
            set { _defaultPosition = value; }
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PointerEventData>("TouchDragBroadcaster.EventDoubleTap", OnDoubleTap),
                CommandsStreams.Main.Subscribe<PointerEventData, TouchDragBroadcaster.TypeE>(
                    "touchDragBroadcaster.touchDrag", OnTouchDrag)
            };

            // Applies DefaultPosition on enable only when this flag is set.
            if (_resetPositionOnEnable)
            {
                ResetPosition();
            }
        }

        private void OnDoubleTap(PointerEventData data)
        {
            ResetPosition();
        }

        private void OnDisable()
        {
            _subscriptions.Dispose();
        }

        public void ResetPosition()
        {
            if (PanObject == null)
            {
                return;
            }
            PanObject.localPosition = DefaultPosition;
        }

        public void OnTouchDrag(PointerEventData data, TouchDragBroadcaster.TypeE type)
        {
            if (PanObject == null)
            {
                return;
            }
            
            var position = PanObject.localPosition;
            var deltaY = data.delta.y * _sensitivity;
            
            var pinchScale = GetComponentInChildren<PinchScale>();
            if (pinchScale != null)
            {
                // Normalized zoom: 0 at MinScale and 1 at MaxScale. Example: Min 1, Max 3, Current
                // 2 gives 0.5. With a delta of 10 and sensitivity 0.3 the step is 3, scaled to
                // 1.5, then multiplied by _pinchSensitivity.
                var pinchValue = (pinchScale.CurrentScale - pinchScale.MinScale) / (pinchScale.MaxScale - pinchScale.MinScale);
                deltaY = Mathf.Lerp(0, deltaY, pinchValue);
                position.y += deltaY * _pinchSensitivity;
                var verticalLimit = GetComponentInChildren<VerticalPanRestrictor>();
                if (verticalLimit != null)
                {
                    // The bounds run from DefaultPosition.y at minimum zoom, which pins the
                    // object, out to YMin and YMax at full zoom.
                    var minLimit = Mathf.Lerp(DefaultPosition.y, verticalLimit.YMin, pinchValue);
                    var maxLimit = Mathf.Lerp(DefaultPosition.y, verticalLimit.YMax,  pinchValue);
                    position.y = Mathf.Clamp(position.y, minLimit, maxLimit);
                }
            }
            else
            {
                // Without a PinchScale the movement is unscaled by zoom and never clamped.
                position.y += deltaY;
            }
            PanObject.localPosition = position; 
        }
    }
}
