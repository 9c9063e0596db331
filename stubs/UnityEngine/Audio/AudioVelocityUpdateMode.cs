// Stand-in for the engine's UnityEngine.AudioVelocityUpdateMode.
namespace UnityEngine
{
    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }
}
