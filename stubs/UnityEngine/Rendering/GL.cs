// Stand-in for the engine's UnityEngine.GL: keeps the matrix stack; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GL
    {
        public const int TRIANGLES = 0x0004;
        public const int QUADS = 0x0007;
        public const int LINES = 0x0001;
        private static readonly Stack<Matrix4x4[]> s_stack = new Stack<Matrix4x4[]>();
        private static Matrix4x4 s_projection = Matrix4x4.identity;
        private static Matrix4x4 s_modelview = Matrix4x4.identity;

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void PushMatrix()
        {
            s_stack.Push(new[] { s_projection, s_modelview });
        }

        public static void PopMatrix()
        {
            if (s_stack.Count == 0)
            {
                return;
            }
            Matrix4x4[] m = s_stack.Pop();
            s_projection = m[0];
            s_modelview = m[1];
        }

        public static void LoadOrtho()
        {
            s_projection = Matrix4x4.Ortho(0f, 1f, 0f, 1f, -1f, 100f);
            s_modelview = Matrix4x4.identity;
        }

        public static void LoadProjectionMatrix(Matrix4x4 mat)
        {
            s_projection = mat;
        }

        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            // The matrix comes back unchanged, whereas Unity adapts it to the graphics API, with
            // its depth range and, when rendering into a texture on some APIs, a vertical flip.
            return proj;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public static void ClearWithSkybox(bool clearDepth, Camera camera)
        {
        }
    }
}
