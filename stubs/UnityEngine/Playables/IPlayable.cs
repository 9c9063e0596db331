// Stand-in for the engine's UnityEngine.Playables.IPlayable.
namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }
}
