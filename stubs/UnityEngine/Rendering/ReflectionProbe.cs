// Stand-in for the engine's UnityEngine.ReflectionProbe.
namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);

        public Vector3 center { get; set; }

        public Bounds bounds
        {
            get { return new Bounds(transform.position + center, size); }
        }
    }
}
