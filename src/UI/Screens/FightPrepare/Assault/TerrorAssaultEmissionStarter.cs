/*
 * Starts the assigned particle system, if one is set.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultEmissionStarter : MonoBehaviour
	{
		[SerializeField] private ParticleSystem _particleSystem;
		
		public void Play()
		{
			if (_particleSystem != null)
			{
				_particleSystem.Play();
			}
		}
	}
}
