// Stand-in for the engine's UnityEngine.ParticleSystemStopBehavior.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }
}
