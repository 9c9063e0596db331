// Stand-in for the engine's UnityEngine.LayerMask: a bit per layer, with the engine's built-in layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        private int _mask;

        public int value
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask._mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask._mask = intVal;
            return mask;
        }

        /// <summary>
        /// Knows only the built-in names, so a layer defined in the project gives -1 here, whereas
        /// Unity returns its index.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_layerNames.Length; i++)
            {
                if (s_layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
