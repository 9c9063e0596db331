/*
 * Animates the inherited bloom threshold and intensity from two curves, started by a direct Play
 * call or by the play event on the main command stream.
 */
using Assets.Scripts.Common;
using Yarx.Subjects;
using UnityEngine;
using ServerSide.Time;

namespace ImageEffects
{
	public class AnimatedBloomEffect : BloomEffect
	{
		public const string EVENT_PLAY = "AnimatedBloomEffect.EventPlay";

		private AnimationCurve _bloomThreshold;
		private AnimationCurve _bloomIntensity;

		private float _duration;
		private float _timer;

		protected override void Awake()
		{
			base.Awake();
			_subscriptions.Add(
				CommandsStreams.Main.Subscribe<AnimationCurve, AnimationCurve>(
					EVENT_PLAY,
					Play));
		}

		public void Play(
			AnimationCurve threshold,
			AnimationCurve intensity)
		{
			_bloomThreshold = threshold;
			_bloomIntensity = intensity;
			// The longer curve sets the run time so both curves finish, e.g. 0.5 s and 1.2 s give
			// 1.2 s.
			_duration = Mathf.Max(_bloomThreshold.GetDuration(), _bloomIntensity.GetDuration());
			_timer = 0;
			enabled = true;
		}

		void Update()
		{
			if (!enabled)
				return;
			_timer += GameTime.DeltaTime;
			BloomThreshold = _bloomThreshold.Evaluate(_timer);
			BloomIntensity = _bloomIntensity.Evaluate(_timer);
			// Evaluation continues until the timer first passes the duration, then the component
			// turns itself off.
			if (_timer > _duration)
				enabled = false;
		}
	}
}
