// Stand-in for the engine's UnityEngine.ParticleSystemCurveMode.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3
    }
}
