/*
 * Turns the globe so a chosen point faces forward, or resets it to its rest orientation, either at
 * once or over a duration. It also tracks the gameplay camera's tilt from position notifications.
 * FocusOnPoint adds that tilt to the orientation, and while focused, later camera moves tilt the
 * globe by the change in angle. The timed variants compute the final orientation first through the
 * immediate methods, then lerp toward it in a coroutine.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Common;
using System;

namespace UI.Screens.BaseMission
{
    public class GlobeWidgetRotationController : MonoBehaviour
    {
        [SerializeField]
        private Transform _globeTransform;

        [SerializeField]
        private Transform _rootTransform;

        /// <summary>
        /// Camera tilt in degrees, from 0 to 90, kept current even while unfocused. A later
        /// FocusOnPoint can then apply the whole tilt at once.
        /// </summary>
        private float _cameraAngle;

        private IDisposable _subscription;
        /// <summary>
        /// Only while true are camera moves applied to the globe as incremental tilts.
        /// </summary>
        private bool isFocused;

        // unity lifecycle ///////////////////////////////////////////////////

        private void OnEnable()
        {
            // Position updates for every label arrive here. OnPositionChanged ignores all except
            // the gameplay camera.
            _subscription = CommandsStreams.Main.Subscribe("PositionChangeNotifier.PositionChanged", (Yarx.Subjects.Callback<string, Vector3>)OnPositionChanged);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        // public methods ////////////////////////////////////////////////////

        public void FocusOnPoint(GlobePoint target)
        {
            isFocused = true;

            // NOTE: Need to reset rotation of the parent to avoid cumulative rotation.
            _rootTransform.rotation = Quaternion.identity;

            // Negated angles undo the turn GlobeView gave the point, which brings the point to the
            // front of the globe.
            Rotate(_globeTransform, -1f * target.Rotation);
            // The full current camera tilt is added on top, so later OnPositionChanged calls only
            // need to apply the difference.
            RotateToCamera(_globeTransform, _cameraAngle);
        }

        public void FocusOnPoint(GlobePoint target, float duration)
        {
            // The start orientation is captured before the immediate focus overwrites it. The
            // immediate result becomes the lerp target, and the coroutine replays the path from
            // the start pose.
            Quaternion startRotation = _globeTransform.rotation;
            FocusOnPoint(target);
            Quaternion targetRotation = _globeTransform.rotation;

            // The routine is started without stopping any earlier one.
            StartCoroutine(RotationRoutine(_globeTransform, startRotation, targetRotation, duration));
        }

        public void ResetRotation()
        {
            isFocused = false;
            _rootTransform.rotation = Quaternion.identity;
            // The globe's local rotation is reset, not its world rotation, so its rest pose
            // follows its parent.
            _globeTransform.localRotation = Quaternion.identity;
        }
        
        public void ResetRotation(float duration, Action onComplete)
        {
            Quaternion startRotation = _globeTransform.rotation;
            ResetRotation();
            Quaternion targetRotation = _globeTransform.rotation;
            
            StartCoroutine(RotationRoutine(_globeTransform, startRotation, targetRotation, duration, onComplete));
        }

        // private methods ///////////////////////////////////////////////////

        private IEnumerator RotationRoutine(Transform rotated, Quaternion fromRotation, Quaternion toRotation, float duration, Action onComplete = null)
        {
            float time = 0;
            // With a duration of 0 or less, the loop is skipped and the final rotation is set at
            // once, with no division by zero.
            while (time < duration)
            {
                float normalizedTime = time / duration;
                rotated.rotation = Quaternion.Lerp(fromRotation, toRotation, normalizedTime);
                time += Time.deltaTime;
                yield return null;
            }

            // This snaps exactly to the target, because the last lerp step usually stops short of
            // t = 1.
            rotated.rotation = toRotation;
            onComplete?.Invoke();
        }
        
        private void Rotate(Transform rotated, Vector2 rotation)
        {
            // The globe starts from its parent's orientation, which FocusOnPoint has just set to
            // identity on the root. It turns about world up first, then world left: the reverse
            // order of GlobeView.RotateInverse.
            rotated.rotation = rotated.parent.rotation;
            rotated.Rotate(Vector3.up, rotation.x, Space.World);
            rotated.Rotate(Vector3.left, rotation.y, Space.World);
        }

        private void RotateToCamera(Transform rotated, float cameraAngle)
        {
            rotated.Rotate(Vector3.left, cameraAngle, Space.World);
        }

        private void OnPositionChanged(string label, Vector3 position)
        {
            if (label != "GameplayCamera") { return; }

            // Zeroing x measures the camera offset only in the vertical plane, ignoring left/right
            // position.
            Vector3 direction = _globeTransform.position - position;
            direction.x = 0;

            float radAngle = Vector3.Angle(direction, Vector3.forward);
            // Vector3.Angle returns degrees from 0 to 180. Folding gives a tilt from 0 to 90, so a
            // camera in front or behind gives the same value; for example, 120 becomes 60.
            float currentAngle = Mathf.Min(radAngle, 180 - radAngle);

            float deltaAngle = currentAngle - _cameraAngle;
            _cameraAngle = currentAngle;

            // Only the change since the last update is applied, because the globe already carries
            // the earlier tilt.
            if (isFocused)
            {
                RotateToCamera(_globeTransform, deltaAngle);
            }
        }
    }
}
