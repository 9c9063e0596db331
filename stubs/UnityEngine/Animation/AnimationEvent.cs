// Stand-in for the engine's UnityEngine.AnimationEvent.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public AnimationEvent()
        {
            functionName = string.Empty;
            stringParameter = string.Empty;
        }

        public string stringParameter { get; set; }

        public string functionName { get; set; }

        public float time { get; set; }
    }
}
