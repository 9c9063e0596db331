// Stand-in for the engine's UnityEngine.Material: keeps the values set on it by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> _offsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> _scales = new Dictionary<int, Vector2>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly List<string> _keywords = new List<string>();
        private int _renderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name)
        {
            // Any material with a shader reports every name as present, whereas Unity answers true
            // only for properties the shader declares.
            return shader != null || _values.ContainsKey(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            // As with the string overload, a non-null shader makes this true for every id, whereas
            // Unity checks the shader's declared properties.
            return shader != null || _values.ContainsKey(nameID);
        }

        public bool SetPass(int pass)
        {
            // This always reports success, whereas Unity returns false when the pass should not be
            // rendered.
            return true;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            _renderQueue = mat._renderQueue;
            _values.Clear();
            foreach (KeyValuePair<int, object> pair in mat._values) _values[pair.Key] = pair.Value;
            _offsets.Clear();
            foreach (KeyValuePair<int, Vector2> pair in mat._offsets) _offsets[pair.Key] = pair.Value;
            _scales.Clear();
            foreach (KeyValuePair<int, Vector2> pair in mat._scales) _scales[pair.Key] = pair.Value;
            _keywords.Clear();
            _keywords.AddRange(mat._keywords);
            _tags.Clear();
            foreach (KeyValuePair<string, string> pair in mat._tags) _tags[pair.Key] = pair.Value;
        }

        private T Get<T>(int id, T fallback)
        {
            object value;
            if (_values.TryGetValue(id, out value) && value is T)
            {
                return (T)value;
            }
            return fallback;
        }

        public void SetFloat(string name, float value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { _values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetInt(string name, int value) { _values[Shader.PropertyToID(name)] = (float)value; }
        public int GetInt(string name) { return (int)Get(Shader.PropertyToID(name), 0f); }
        public int GetInt(int nameID) { return (int)Get(nameID, 0f); }

        public void SetColor(string name, Color value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { _values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public Color GetColor(int nameID)
        {
            object value;
            if (_values.TryGetValue(nameID, out value))
            {
                if (value is Color) return (Color)value;
                if (value is Vector4) return (Vector4)value;
            }
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value) { _values[Shader.PropertyToID(name)] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        public Vector4 GetVector(int nameID)
        {
            object value;
            if (_values.TryGetValue(nameID, out value))
            {
                if (value is Vector4) return (Vector4)value;
                if (value is Color) return (Color)value;
            }
            return Vector4.zero;
        }

        public void SetMatrix(string name, Matrix4x4 value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(string name, Texture value) { _values[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
        public void SetTextureOffset(string name, Vector2 value) { _offsets[Shader.PropertyToID(name)] = value; }

        public void SetTextureScale(string name, Vector2 value) { _scales[Shader.PropertyToID(name)] = value; }
    }
}
