// Stand-in for the engine's UnityEngine.Avatar.
namespace UnityEngine
{
    public class Avatar : Object
    {
    }
}
