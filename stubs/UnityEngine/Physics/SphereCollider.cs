// Stand-in for the engine's UnityEngine.SphereCollider.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            // Ignores enabled; Unity gives empty bounds for a disabled collider.
            get { return WorldBounds(center, Vector3.one * (radius * 2f)); }
        }
    }
}
