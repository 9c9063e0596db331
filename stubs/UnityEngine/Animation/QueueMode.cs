// Stand-in for the engine's UnityEngine.QueueMode.
namespace UnityEngine
{
    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }
}
