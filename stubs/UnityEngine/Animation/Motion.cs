// Stand-in for the engine's UnityEngine.Motion.
namespace UnityEngine
{
    public class Motion : Object
    {
    }
}
