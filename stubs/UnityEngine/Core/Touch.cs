// Stand-in for the engine's UnityEngine.Touch.
namespace UnityEngine
{
    /// <summary>
    /// Carries only fingerId, position, deltaPosition and phase, far fewer fields than Unity's
    /// Touch.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }
}
