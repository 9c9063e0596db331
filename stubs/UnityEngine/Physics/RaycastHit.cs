// Stand-in for the engine's UnityEngine.RaycastHit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Transform transform
        {
            // This gives the collider's own transform even when the collider has a rigidbody,
            // unlike Unity, which gives the attached rigidbody's transform in that case.
            get { return collider != null ? collider.transform : null; }
        }
    }
}
