/*
 * Sends its two serialized bloom curves as the play event on the main command stream, on enable
 * unless that is turned off.
 */
using UnityEngine;

namespace ImageEffects
{
	public class BloomEffectAnimation : MonoBehaviour
	{
		[SerializeField] private AnimationCurve _bloomThreshold;
		[SerializeField] private AnimationCurve _bloomIntensity;
		[SerializeField] private bool _activateOnEnable = true;

		void OnEnable()
		{
			if (_activateOnEnable)
				Activate();
		}

		public void Activate()
		{
			CommandsStreams.Main.OnNext(AnimatedBloomEffect.EVENT_PLAY, _bloomThreshold, _bloomIntensity);
		}
	}
}
