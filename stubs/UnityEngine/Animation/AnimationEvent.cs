// Stand-in for the engine's UnityEngine.AnimationEvent.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public AnimationEvent()
        {
            stringParameter = string.Empty;
        }

        public string stringParameter { get; set; }

        public float time { get; set; }
    }
}
