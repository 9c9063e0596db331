/*
 * Adds two public Vector3 fields to the partial CameraSettings class.
 */
using UnityEngine;

namespace UI
{
    public partial class CameraSettings
    {
        public Vector3 CameraPosition;
        public Vector3 LocalRotation;
    }
}
