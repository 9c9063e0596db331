// Stand-in for ProBuilder 2's pb_Face: the triangles of one face and the material set on it.
using UnityEngine;

namespace ProBuilder2.Common
{
    public class pb_Face
    {
        public pb_Face(int[] indices, int[] distinctIndices)
        {
            this.indices = indices;
            this.distinctIndices = distinctIndices;
        }

        public int[] indices { get; private set; }
        public int[] distinctIndices { get; private set; }
        public Material material { get; set; }
    }
}
