/*
 * Each LateUpdate, including in edit mode, pins this RectTransform to the screen position of a
 * world object. It also draws a two-point line from a world point to a canvas point.
 */
using UnityEngine;

namespace UI
{
    [ExecuteInEditMode]
    public class CanvasHolder : MonoBehaviour
    {
        public Transform Holder = null;

        public Transform ObjectLinePoint = null;
        public RectTransform CanvasLinePoint = null;

        [SerializeField]
        private Camera _camera = null;

        private void LateUpdate()
        {
            if (_camera == null)
            {
                // Falls back to Camera.main each frame while no camera is assigned.
                _camera = Camera.main;
            }

            if (_camera == null || Holder == null)
            {
                return;
            }

            RectTransform rt = transform as RectTransform;
            rt.position = _camera.WorldToScreenPoint(Holder.position);

            LineRenderer lr = GetComponent<LineRenderer>();
            if (lr == null)
            {
                // The LineRenderer is created once with two vertices and stays; later frames only
                // toggle and reposition it.
                lr = gameObject.AddComponent<LineRenderer>();
                lr.SetVertexCount(2);
                lr.SetWidth(0.02f, 0.02f);
            }

            if (ObjectLinePoint != null && CanvasLinePoint != null)
            {
                lr.enabled = true;
                lr.SetPosition(0, ObjectLinePoint.position);
                lr.SetPosition(1, _camera.ScreenToWorldPoint(CanvasLinePoint.position));
            }
            else
            {
                lr.enabled = false;
            }
        }
    }
}
