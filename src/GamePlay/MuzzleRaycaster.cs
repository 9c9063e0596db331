/*
 * Each frame, casts a few horizontal rays spread across the particle system's cone and stops
 * particles at the geometry those rays hit. Each live particle is matched to the ray of the sector
 * it lies in by its horizontal angle. Any particle farther away than that ray's hit distance is
 * moved back onto that distance and given zero remaining lifetime.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay
{
	/// <summary>
	/// Clips the particles of a muzzle flash against geometry found by a fan of raycasts,
	/// so that smoke and other particles do not pass through walls.
	/// </summary>
	public class MuzzleRaycaster : MonoBehaviour
	{
		public struct RayInfo
		{
			public Ray TargetRay;
			public float Distance;

			public RayInfo(Ray ray, float distance)
			{
				TargetRay = ray;
				Distance = distance;
			}
		}

		private const float MaxCastDistance = 64f;

		[SerializeField] private ParticleSystem _particleSystem;

		[SerializeField] [Range(1, 5)] private int _rayCount = 3;

		[SerializeField] private float _offset = 2;

		private ParticleSystem.Particle[] _particles;

		private float _step;
		private float _coneAngle;
		private float _startAngle;
		private RayInfo[] _rays;

		public void Awake()
		{
			_coneAngle = _particleSystem.shape.angle;
			// The cone is split into _rayCount equal sectors with one ray through each centre. For
			// example, a 30° cone with 3 rays gives a 20° step and rays at -20°, 0° and 20°.
			_step = _coneAngle * 2 / _rayCount;
			_startAngle = _step / 2 - _coneAngle;
			_rays = new RayInfo[_rayCount];
		}

		public void LateUpdate()
		{
			// The buffer only grows, so it always holds maxParticles particles.
			if (_particles == null || _particles.Length < _particleSystem.main.maxParticles)
			{
				_particles = new ParticleSystem.Particle[_particleSystem.main.maxParticles];
			}

			var rays = GetRays();

			var numParticlesAlive = _particleSystem.GetParticles(_particles);

			var transform = _particleSystem.transform;
			var position = transform.position;
			// Forward is flattened onto the emitter's height so that the angles below are
			// horizontal only.
			var direction = (position + transform.forward).ChangeY(position.y) - position;

			for (var i = 0; i < numParticlesAlive; i++)
			{
				var distance = Vector3.Distance(position, _particles[i].position);
				var particleDir = (_particles[i].position.ChangeY(position.y) - position).normalized;
				var angle = Vector3.SignedAngle(direction, particleDir, Vector3.up);
				// For a 30° cone and 20° step, a particle at 15° gives floor(45/20) = 2, the
				// rightmost ray. Angles outside the cone are clamped to the edge rays.
				var index = Mathf.Clamp(Mathf.FloorToInt((_coneAngle + angle) / _step), 0, _rays.Length - 1);
				var rayCastInfo = _rays[index];
				if (distance > rayCastInfo.Distance)
				{
					var newPosition = position + (_particles[i].position - position).normalized * rayCastInfo.Distance;
					_particles[i].position = newPosition;
					_particles[i].remainingLifetime = 0;
				}
			}

			// Writes the moved and killed particles back. The live count stays unchanged.
			_particleSystem.SetParticles(_particles, numParticlesAlive);
		}

		private RayInfo[] GetRays()
		{
			for (var index = 0; index < _rays.Length; index++)
			{
				var ray = GetRay(index);
				_rays[index] = new RayInfo(ray, GetCastDistance(ray));
			}

			return _rays;
		}


		private Ray GetRay(int index)
		{
			var rot = Quaternion.AngleAxis(_startAngle + _step * index, Vector3.up);

			var transform = _particleSystem.transform;
			return new Ray(transform.position, rot * transform.forward);
		}

		private float GetCastDistance(Ray ray)
		{
			RaycastHit hit;
			// The cast starts _offset units along the ray, so hits closer than that are ignored.
			// The offset is added back to get a distance from the emitter, and a miss returns
			// MaxCastDistance.
			var offseted = new Ray(ray.origin + _offset * ray.direction, ray.direction);

			if (Physics.Raycast(offseted, out hit, MaxCastDistance))
			{
				return hit.distance + _offset;
			}

			return MaxCastDistance;
		}
	}
}
