// Stand-in for ProBuilder 2's pb_Face: the vertices of one face.
namespace ProBuilder2.Common
{
    public class pb_Face
    {
        public pb_Face(int[] distinctIndices)
        {
            this.distinctIndices = distinctIndices;
        }

        public int[] distinctIndices { get; private set; }
    }
}
