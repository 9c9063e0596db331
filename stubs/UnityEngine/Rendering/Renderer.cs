// Stand-in for the engine's UnityEngine.Renderer: holds its materials and settings; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _sharedMaterials = new Material[0];
        private bool _instanced;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                else
                {
                    _sharedMaterials = (Material[])_sharedMaterials.Clone();
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = false;
            }
        }

        // The first read makes the renderer's own copies, as the engine does.
        public Material material
        {
            get
            {
                InstantiateMaterials();
                return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            }
            set
            {
                sharedMaterial = value;
                _instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                InstantiateMaterials();
                return (Material[])_sharedMaterials.Clone();
            }
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = true;
            }
        }

        // Fills the list with the renderer's own copies, like the materials getter.
        public void GetMaterials(System.Collections.Generic.List<Material> m)
        {
            InstantiateMaterials();
            m.Clear();
            m.AddRange(_sharedMaterials);
        }

        private void InstantiateMaterials()
        {
            if (_instanced)
            {
                return;
            }
            _instanced = true;
            Material[] copies = new Material[_sharedMaterials.Length];
            for (int i = 0; i < copies.Length; i++)
            {
                Material source = _sharedMaterials[i];
                if (source != null)
                {
                    copies[i] = new Material(source);
                    copies[i].name = source.name + " (Instance)";
                }
            }
            _sharedMaterials = copies;
        }

        public virtual Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 matrix)
        {
            Vector3 center = matrix.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = matrix.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 ay = matrix.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 az = matrix.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 extents = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(center, extents * 2f);
        }

        /// <summary>
        /// These settings are only stored and nothing reads them, unlike Unity, where they control
        /// shadows, probes and lightmaps when drawing.
        /// </summary>
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public bool useLightProbes { get; set; } = true;

        public Transform probeAnchor { get; set; }

        public int lightmapIndex { get; set; } = -1;

        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
    }
}
