/*
 * Turns each live particle of the attached system to face a camera every frame, in edit mode as
 * well, by rewriting its rotation axis and angle.
 */
using UnityEngine;

namespace ImageEffects
{
	[RequireComponent(typeof(ParticleSystem))]
	[ExecuteInEditMode]
	public class Billboard : MonoBehaviour
	{
		public Camera Camera;
		public bool Constrained = true;

		private ParticleSystem _system;
		private ParticleSystemRenderer _renderer;
		private ParticleSystem.Particle[] _particles;


		private void Awake()
		{
			_system = GetComponent<ParticleSystem>();
			_renderer = GetComponent<ParticleSystemRenderer>();
			if (Camera == null)
				Camera = Camera.main;
		}

		private void Update()
		{
			if (Camera == null)
				return;

			// The buffer is reallocated only when it is smaller than the system's particle limit,
			// and reused otherwise.
			if (_particles == null || _particles.Length < _system.maxParticles)
				_particles = new ParticleSystem.Particle[_system.maxParticles];

			// The inverse of the object's rotation brings the world-space look rotation into the
			// system's local space.
			Quaternion parentRotationInv = Quaternion.Inverse(transform.rotation);
			float angle;
			Vector3 axis;
			int lenght = _system.GetParticles(_particles);
			for (int i = 0; i < lenght; i++)
			{
				ParticleSystem.Particle particle = _particles[i];
				// Constrained faces each particle toward the camera's position; otherwise every
				// particle takes the camera's forward direction.
				Vector3 toCamera = Constrained
					? transform.position + particle.position - Camera.transform.position
					: Camera.transform.rotation * Vector3.forward;
				(parentRotationInv * Quaternion.LookRotation(-toCamera)).ToAngleAxis(out angle, out axis);
				_particles[i].axisOfRotation = axis;
				_particles[i].rotation = angle;
			}
			// Only the particles read this frame are written back.
			_system.SetParticles(_particles, lenght);
		}
	}
}
