// Stand-in for the engine's UnityEngine.RigidbodyType2D.
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Static = 2
    }
}
