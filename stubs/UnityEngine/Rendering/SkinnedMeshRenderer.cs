// Stand-in for the engine's UnityEngine.SkinnedMeshRenderer.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform rootBone { get; set; }

        public Bounds localBounds { get; set; }

        /// <summary>
        /// localBounds is used only when sharedMesh is null, whereas Unity bases these bounds on
        /// localBounds.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Bounds local = sharedMesh != null ? sharedMesh.bounds : localBounds;
                Transform root = rootBone != null ? rootBone : transform;
                return TransformBounds(local, root.localToWorldMatrix);
            }
        }
    }
}
