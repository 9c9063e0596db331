/*
 * Holds shadow-map bounds data so it can be drawn as gizmos. The setters store a bounds box with
 * its matrix, a world-space box, optional bound-point objects, and centre, left and right points
 * with a radius. Draw renders all of these with Gizmos, which only has an effect inside Unity's
 * gizmo-drawing callbacks. SetBoundAfterTransformation and Draw are Conditional on UNITY_EDITOR,
 * so calls to them are removed from builds without that symbol, while the other setters still run.
 */
using System.Diagnostics;
using UnityEngine;

namespace ImageEffects
{
    public partial class DebugShadowMapBoundses
    {
        private Bounds _debugDrawBoundsBeforeTransformation;
        private Matrix4x4 _matrix;
        private float _radius;
        private GameObject[] _boundPoints;
        private Vector3 _shadowCenter;
        private Vector3 _shadowBoundsSize;
        private Vector3 _center;
        private Vector3 _right;
        private Vector3 _left;

        [Conditional("UNITY_EDITOR")]
        public void SetBoundAfterTransformation(Bounds bounds, Matrix4x4 matrix)
        {
            _matrix = matrix;
            _debugDrawBoundsBeforeTransformation = bounds;
        }

        [Conditional("UNITY_EDITOR")]
        public void Draw()
        {
            Color c = Color.red;
            c.a = 0.25f;
            Gizmos.color = c;
            // The first two cubes are drawn in the space of the stored matrix; the matrix is reset
            // to identity before the world-space box is drawn.
            Gizmos.matrix = _matrix;
            Vector3 bField = _debugDrawBoundsBeforeTransformation.size;
            Gizmos.DrawCube(_debugDrawBoundsBeforeTransformation.center, bField);
            // Setting z to 0.1 draws a thin yellow slab of the same box over the red cube.
            bField.z = 0.1f;
            c = Color.yellow;
            c.a = 0.1f;
            Gizmos.color = c;
            Gizmos.DrawCube(_debugDrawBoundsBeforeTransformation.center, bField);
            Gizmos.matrix = Matrix4x4.identity;
            c = Color.white;
            c.a = 0.3f;
            Gizmos.color = c;
            Gizmos.DrawCube(_shadowCenter, _shadowBoundsSize);
            // When bound-point objects are supplied, a sphere is drawn at each of them instead of
            // the centre, right and left spheres and the radius wire sphere.
            if (_boundPoints != null && _boundPoints.Length > 0)
            {
                foreach (GameObject boundPoint in _boundPoints)
                {
                    Gizmos.DrawSphere(boundPoint.transform.position, 0.2f);
                }
            }
            else
            {
                c.a = 1f;
                Gizmos.color = c;
                Gizmos.DrawSphere(_center, 0.2f);
                Gizmos.DrawSphere(_right, 0.2f);
                Gizmos.DrawSphere(_left, 0.2f);
                Gizmos.DrawWireSphere(_center, _radius);
            }
        }

        public void SetBoundsPoints(GameObject[] boundPoints)
        {
            _boundPoints = boundPoints;
        }

        public void SetBoundBeforeTransformation(Vector3 shadowCenter, Vector3 shadowBoundsSize)
        {
            _shadowBoundsSize = shadowBoundsSize;
            _shadowCenter = shadowCenter;
        }

        public void SetCenterRightLeftPoints(Vector3 left, Vector3 right, Vector3 center, float radius)
        {
            this._radius = radius;
            _center = center;
            _right = right;
            _left = left;
        }
    }
}
