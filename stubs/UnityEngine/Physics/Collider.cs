// Stand-in for the engine's UnityEngine.Collider: holds its settings; collides with nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            return Renderer.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix);
        }
    }
}
