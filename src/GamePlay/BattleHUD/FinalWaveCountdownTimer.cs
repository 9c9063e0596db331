using System;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using Yarx.Subjects;

namespace GamePlay.BattleHUD
{
	/// <summary>
	/// Shows a countdown both as whole seconds in a Text and as a radial mask on the foreground
	/// material. StartCountdown resets the time and subscribes to _seconds. Update then lowers the
	/// time every frame and pushes new values, and onComplete fires once when the value first
	/// reaches zero.
	/// </summary>
	public class FinalWaveCountdownTimer : MonoBehaviour
	{
		[SerializeField]
		private Text _timer;
		
		[SerializeField]
		private UIMesh _foregroundUIMesh;
		
		private IDisposable _subscription;
		
		/// <summary>
		/// Gets the whole seconds left on every update; completion takes only the first value at
		/// or below zero.
		/// </summary>
		private readonly UnityBehavior<int> _seconds = new UnityBehavior<int>(0);
		private float _duration;
		private float _remainingTime;
		
		private Material _cooldownCircleMaterial;

		private void Awake()
		{
			_cooldownCircleMaterial = _foregroundUIMesh.material;
			// The mask starts full before any countdown begins.
			_cooldownCircleMaterial.SetFloat("_MaskOffset", 1f);
		}

		public void SetTintColor(Color color)
		{
			_cooldownCircleMaterial.SetColor("_Color", color);
		}

		public void StartCountdown(float duration, Action onComplete)
		{
			ClearSubscription();

			_duration = duration;
			_remainingTime = duration;
			UpdateTimer(_remainingTime);
			
			_subscription = _seconds
				.Do((seconds) => _timer.text = seconds.ToString())
				.First((seconds) => seconds <= 0)
				.Subscribe(_ => onComplete());
		}
		
		private void Update()
		{
			_remainingTime = Mathf.Max(0f, _remainingTime - Time.deltaTime);
			
			UpdateTimer(_remainingTime);
		}
		
		private void UpdateTimer(float remainingTime)
		{
			// Example: with duration 30 and 12.4 s remaining, the mask is about 0.41 and the text
			// shows 13. Rounding up keeps 1 on screen until the time clamps to exactly 0.
			var maskOffset = remainingTime / _duration;
			
			if(_cooldownCircleMaterial != null)
				_cooldownCircleMaterial.SetFloat("_MaskOffset", maskOffset);
			
			_seconds.OnNext(Mathf.CeilToInt(remainingTime));
		}

		private void ClearSubscription()
		{
			Utils.DisposeAndSetNull(ref _subscription);
		}
		
		private void OnDisable()
		{
			// Disposing here means a countdown interrupted by disabling never calls its
			// onComplete.
			ClearSubscription();
		}
	}
}
