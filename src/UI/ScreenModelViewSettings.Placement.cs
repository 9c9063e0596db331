/*
 * Adds public placement fields hidden from the Inspector, with Scale defaulting to one rather than
 * zero.
 */
using UnityEngine;

namespace UI
{
    public partial class ScreenModelViewSettings
    {
        [HideInInspector]
        public Vector3 WorldPosition;

        [HideInInspector]
        public Vector3 Scale = Vector3.one;

        [HideInInspector]
        public Vector3 ParentLocalPosition;
    }
}
