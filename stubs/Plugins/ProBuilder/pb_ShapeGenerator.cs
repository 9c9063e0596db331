// Stand-in for ProBuilder 2's pb_ShapeGenerator: builds the vertices and faces of a plane on a new object.
using UnityEngine;

namespace ProBuilder2.Common
{
    public static class pb_ShapeGenerator
    {
        /// <summary>
        /// A width by height plane facing up, centred on the origin, cut into (widthCuts + 1) by
        /// (heightCuts + 1) quads; each quad has its own four vertices.
        /// </summary>
        public static pb_Object PlaneGenerator(float width, float height, int widthCuts, int heightCuts, Axis axis, bool smooth)
        {
            int columns = widthCuts + 1;
            int rows = heightCuts + 1;
            float cellWidth = width / columns;
            float cellHeight = height / rows;
            var vertices = new Vector3[columns * rows * 4];
            var faces = new pb_Face[columns * rows];
            int v = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    float x0 = column * cellWidth - width * .5f;
                    float z0 = row * cellHeight - height * .5f;
                    vertices[v] = new Vector3(x0, 0f, z0);
                    vertices[v + 1] = new Vector3(x0 + cellWidth, 0f, z0);
                    vertices[v + 2] = new Vector3(x0, 0f, z0 + cellHeight);
                    vertices[v + 3] = new Vector3(x0 + cellWidth, 0f, z0 + cellHeight);
                    faces[row * columns + column] = new pb_Face(new[] { v, v + 1, v + 2, v + 3 });
                    v += 4;
                }
            }

            var gameObject = new GameObject("Plane");
            var pb = gameObject.AddComponent<pb_Object>();
            pb.SetGeometry(vertices, faces);
            return pb;
        }
    }
}
