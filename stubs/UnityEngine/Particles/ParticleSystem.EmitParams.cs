// Stand-in for the engine's UnityEngine.ParticleSystem.EmitParams.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float startLifetime { get; set; }

            public float startSize { get; set; }

            public Color32 startColor { get; set; }
        }
    }
}
