// Stand-in for the engine's UnityEngine.MeshCollider.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            // Ignores enabled; Unity gives empty bounds for a disabled collider.
            get
            {
                if (sharedMesh == null)
                {
                    return base.bounds;
                }
                return Renderer.TransformBounds(sharedMesh.bounds, transform.localToWorldMatrix);
            }
        }
    }
}
