// Stand-in for the engine's UnityEngine.AudioListener.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
