/*
 * Rotates the object around the vertical axis in response to drag events broadcast on
 * CommandsStreams.Main, listening only while it is enabled. The rotation found at Awake is saved
 * once and restored by ResetRotation. Subclasses can change the space in which the turn is
 * applied.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Yarx;

namespace UI
{
    /// <summary>
    /// Turns this object around the world up axis while a drag of its TouchDragBroadcaster type
    /// (or of type All) runs; ResetRotation brings back the rotation it started with.
    /// </summary>
    public class DragRotation : MonoBehaviour
    {
        [SerializeField] private TouchDragBroadcaster.TypeE _type = TouchDragBroadcaster.TypeE.All;
        /// <summary>
        /// Example: a drag of 40 pixels to the right turns the object by minus 20 degrees.
        /// </summary>
        [SerializeField] private float _degreesPerPixel = 0.5f;

        private Quaternion _initialRotation;
        /// <summary>
        /// Guards SaveInitialRotation so that the first recorded rotation is never overwritten.
        /// </summary>
        private bool _isInitialRotationSet;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            SaveInitialRotation();
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PointerEventData, TouchDragBroadcaster.TypeE>(TouchDragBroadcaster.EVENT_TOUCH_DRAG, OnDrag)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void ResetRotation()
        {
            // Saves the current rotation if Awake has not run yet, so the reset never restores an
            // unset value.
            SaveInitialRotation();
            transform.localRotation = _initialRotation;
        }

        private void SaveInitialRotation()
        {
            if (!_isInitialRotationSet)
            {
                _initialRotation = transform.localRotation;
                _isInitialRotationSet = true;
            }
        }

        protected virtual Space RotationSpace
        {
            get { return Space.World; }
        }

        private void OnDrag(PointerEventData eventData, TouchDragBroadcaster.TypeE type)
        {
            // A type of All on either side matches any drag.
            if (type == _type || type == TouchDragBroadcaster.TypeE.All || _type == TouchDragBroadcaster.TypeE.All)
            {
                // Only horizontal movement is used. RotationSpace decides whether the turn is
                // about the world up axis or the object's own up axis.
                transform.Rotate(0f, -eventData.delta.x * _degreesPerPixel, 0f, RotationSpace);
            }
        }
    }
}
