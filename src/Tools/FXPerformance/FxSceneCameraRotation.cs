/*
 * Rotates this object with single-finger drags, measured from the angles held when the touch
 * began. A drag across the full screen width turns it 180 degrees of yaw, and one across the full
 * height turns it 90 degrees of pitch.
 */
using UnityEngine;

namespace Tools.FXPerformance
{
    public partial class FxSceneCameraRotation : MonoBehaviour
    {
        private float _angleX = 0.0f;
        private float _angleY = 0.0f;
        private float _angleTempX = 0.0f;
        private float _angleTempY = 0.0f;
        private Vector2 _previousPos;
        private Vector2 _currentPos;

        void Start()
        {
            transform.rotation = Quaternion.Euler(_angleY, _angleX, 0);
        }

        void Update()
        {

            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    _previousPos = Input.GetTouch(0).position;
                    // Saving the angles at touch start lets each move set the rotation from the
                    // drag's total offset rather than adding per-frame steps.
                    _angleTempX = _angleX;
                    _angleTempY = _angleY;
                }

                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    _currentPos = Input.GetTouch(0).position;

                    // Example: a 540-pixel drag on a 1080-pixel-wide screen adds 90 degrees of
                    // yaw.
                    _angleX = _angleTempX + (_currentPos.x - _previousPos.x) * 180 / Screen.width;
                    // The offset is subtracted, so dragging upward lowers the X angle and tilts
                    // the view up.
                    _angleY = _angleTempY - (_currentPos.y - _previousPos.y) * 90 / Screen.height;

                    transform.rotation = Quaternion.Euler(_angleY, _angleX, 0);
                }
            }
        }
    }
}
