// Stand-in for the engine's UnityEngine.LODGroup.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public LODFadeMode fadeMode { get; set; }

        public float size { get; set; } = 1f;

        public LOD[] GetLODs()
        {
            return (LOD[])_lods.Clone();
        }

        public void SetLODs(LOD[] lods)
        {
            _lods = lods != null ? (LOD[])lods.Clone() : new LOD[0];
        }
    }
}
