// Stand-in for the engine's UnityEngine.Playables.DirectorWrapMode.
namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }
}
