// Stand-in for ProBuilder 2's pb_ShapeGenerator: builds the vertices and faces of a plane on a new object.
using UnityEngine;

namespace ProBuilder2.Common
{
    public static class pb_ShapeGenerator
    {
        /// <summary>
        /// A width by height plane centred on the origin, cut into (widthCuts + 1) by (heightCuts + 1)
        /// quads; each quad has its own four vertices.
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
                    float y0 = row * cellHeight - height * .5f;
                    vertices[v] = ToAxis(x0, y0, axis);
                    vertices[v + 1] = ToAxis(x0 + cellWidth, y0, axis);
                    vertices[v + 2] = ToAxis(x0, y0 + cellHeight, axis);
                    vertices[v + 3] = ToAxis(x0 + cellWidth, y0 + cellHeight, axis);
                    faces[row * columns + column] = new pb_Face(
                        new[] { v, v + 1, v + 2, v + 1, v + 3, v + 2 },
                        new[] { v, v + 1, v + 2, v + 3 });
                    v += 4;
                }
            }

            var gameObject = new GameObject("Plane");
            var pb = gameObject.AddComponent<pb_Object>();
            pb.SetGeometry(vertices, faces);
            return pb;
        }

        private static Vector3 ToAxis(float x, float y, Axis axis)
        {
            switch (axis)
            {
                case Axis.Right:
                    return new Vector3(0f, y, -x);
                case Axis.Left:
                    return new Vector3(0f, y, x);
                case Axis.Down:
                    return new Vector3(x, 0f, -y);
                case Axis.Forward:
                    return new Vector3(-x, y, 0f);
                case Axis.Backward:
                    return new Vector3(x, y, 0f);
                default:
                    return new Vector3(x, 0f, y);
            }
        }
    }
}
