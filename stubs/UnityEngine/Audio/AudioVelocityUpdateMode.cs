// Stand-in for the engine's UnityEngine.AudioVelocityUpdateMode.
namespace UnityEngine
{
    public enum AudioVelocityUpdateMode
    {
        Dynamic = 2
    }
}
