// Stand-in for ProBuilder 2's pb_Object: keeps the vertices and faces set on it; builds, paints and colours no mesh.
using UnityEngine;

namespace ProBuilder2.Common
{
    public class pb_Object : MonoBehaviour
    {
        public Vector3[] vertices { get; private set; }
        public pb_Face[] faces { get; private set; }

        public void SetGeometry(Vector3[] vertices, pb_Face[] faces)
        {
            this.vertices = vertices;
            this.faces = faces;
        }

        public void SetFaceMaterial(pb_Face[] faces, Material material)
        {
        }

        public void SetFaceColor(pb_Face face, Color color)
        {
        }

        public void ToMesh()
        {
        }

        public void Refresh()
        {
        }

        public void RefreshColors()
        {
        }
    }
}
