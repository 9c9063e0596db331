// Stand-in for ProBuilder 2's pb_Object: keeps the vertices, faces, materials and colours set on it; builds no mesh.
using UnityEngine;

namespace ProBuilder2.Common
{
    public class pb_Object : MonoBehaviour
    {
        public Vector3[] vertices { get; private set; }
        public pb_Face[] faces { get; private set; }
        public Color[] colors { get; private set; }

        public void SetGeometry(Vector3[] vertices, pb_Face[] faces)
        {
            this.vertices = vertices;
            this.faces = faces;
            colors = new Color[vertices.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Color.white;
        }

        public void SetFaceMaterial(pb_Face[] faces, Material material)
        {
            foreach (var face in faces)
                face.material = material;
        }

        public void SetFaceColor(pb_Face face, Color color)
        {
            foreach (int i in face.distinctIndices)
                colors[i] = color;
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
