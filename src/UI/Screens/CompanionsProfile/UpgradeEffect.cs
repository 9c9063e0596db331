/*
 * Plays a particle burst each time the object is enabled, and deactivates the object once the
 * particles stop, so enabling it again replays the burst.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.Screens.CompanionsProfile
{
	public class UpgradeEffect : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem _particleSystem;

		private void OnEnable()
		{
			_particleSystem.Play();
		}

		private void Update()
		{
			if (!_particleSystem.isPlaying)
			{
				base.gameObject.SetActive(false);
			}
		}
	}
}
