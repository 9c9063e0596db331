// Stand-in for the engine's UnityEngine.BoxCollider.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            // Ignores enabled; Unity gives empty bounds for a disabled collider.
            get { return WorldBounds(center, size); }
        }
    }
}
