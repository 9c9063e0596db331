// Stand-in for the engine's UnityEngine.CapsuleCollider.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0, 1 and 2 are the x, y and z axes.
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return WorldBounds(center, size);
            }
        }
    }
}
