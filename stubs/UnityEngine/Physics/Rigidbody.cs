// Stand-in for the engine's UnityEngine.Rigidbody: holds its state; forces change the stored velocity, nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private float _mass = 1f;
        private bool _sleeping;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public float mass
        {
            get { return _mass; }
            set { _mass = value; }
        }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public RigidbodyConstraints constraints { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 centerOfMass { get; set; }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
            {
                return;
            }
            _sleeping = false;
            // The stored velocity changes at once, while Unity applies added forces at its next
            // physics step.
            velocity += VelocityChange(force, mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 center = worldCenterOfMass;
            Vector3 source = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 dir = center - source;
            float distance = dir.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = distance > 0f ? dir / distance : Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        private Vector3 VelocityChange(Vector3 amount, ForceMode mode)
        {
            float m = _mass > 0f ? _mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    return amount * (Time.fixedDeltaTime / m);
                case ForceMode.Acceleration:
                    return amount * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return amount / m;
                default:
                    return amount;
            }
        }

        public void Sleep()
        {
            _sleeping = true;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public bool IsSleeping()
        {
            return _sleeping;
        }
    }
}
