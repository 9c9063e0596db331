// Stand-in for the engine's UnityEngine.Collider2D.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }
    }
}
