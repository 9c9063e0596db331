// Stand-in for the engine's UnityEngine.Collider: holds its settings; the physics stand-in's rays test it.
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

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            return Renderer.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix);
        }
    }
}
