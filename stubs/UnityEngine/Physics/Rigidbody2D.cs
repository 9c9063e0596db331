// Stand-in for the engine's UnityEngine.Rigidbody2D: holds its state; forces change the stored velocity.
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }

        public float angularVelocity { get; set; }

        public float mass { get; set; } = 1f;

        public RigidbodyType2D bodyType { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            float m = mass > 0f ? mass : 1f;
            // The velocity changes at once, while Unity applies the force at its next physics
            // step.
            velocity += mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m);
        }

        public void Sleep()
        {
            velocity = Vector2.zero;
            angularVelocity = 0f;
        }
    }
}
