// Stand-in for the engine's UnityEngine.Shader: a named shader and the global shader values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_keywords = new HashSet<string>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Any non-empty name gives a shader, which is created on first request, unlike Unity,
        /// which returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>
        /// Always true here, whereas Unity reports false when the hardware cannot run the shader.
        /// </summary>
        public bool isSupported
        {
            get { return true; }
        }

        public static int globalMaximumLOD { get; set; } = -1;

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        public static void EnableKeyword(string keyword)
        {
            s_keywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_keywords.Remove(keyword);
        }

        public static void SetGlobalFloat(string name, float value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(string name, Color value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals[PropertyToID(name)] = value; }
    }
}
