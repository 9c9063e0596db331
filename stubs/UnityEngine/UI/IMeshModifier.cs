// Stand-in for the engine's UnityEngine.UI.IMeshModifier.
namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }
}
