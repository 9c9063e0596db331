/*
 * Lights a point light once over a particle system's lifetime: dark during the start delay, then
 * intensity follows LightIntensity scaled by 8, then off.
 */
using ServerSide.Time;
using UnityEngine;

[ExecuteInEditMode]
public class PointLightIntensity : MonoBehaviour
{
	public AnimationCurve LightIntensity = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	private Light _light;
	private ParticleSystem _system;
	private float _effectDuration;
	private float _oneOverEffectDuration;
	private float _elapsedTime;
	private float _startDelay;

	void Start()
	{
		this._light = GetComponent<Light>();
		_light.enabled = false;
		_light.bounceIntensity = 0;
		_light.shadows = LightShadows.None;
		// Light is made cheap: no bounce, no shadows and per-vertex rendering.
		_light.renderMode = LightRenderMode.ForceVertex;
		_system = GetComponent<ParticleSystem>();
		_effectDuration = _system.startLifetime;
		_startDelay = _system.startDelay;
		_oneOverEffectDuration = 1 / _effectDuration;
		_elapsedTime = 0f;
	}

	void Update()
	{
		_elapsedTime += GameTime.DeltaTime;
		if (_elapsedTime >= (_startDelay + _effectDuration))
		{
			_light.enabled = false;
		}
		else if (_elapsedTime >= _startDelay)
		{
			_light.enabled = true;
			float fxAge = (_elapsedTime - _startDelay) % _effectDuration;
			// Normalized age picks the curve point: delay 0.5 and lifetime 2 at elapsed 1.5 give
			// 0.5, so the default curve yields 0.5 * 8 = 4.
			_light.intensity = LightIntensity.Evaluate(fxAge * _oneOverEffectDuration) * 8f;
		}
	}
}
