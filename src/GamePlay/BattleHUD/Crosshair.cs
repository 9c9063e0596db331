/*
 * Animates a crosshair through its Animator and size. Hit events dealt by the local player, other
 * than damage over time, start a hit flash that ramps up and then decays along a curve, and shoot
 * events start a shot scale pulse that grows and then shrinks. LateUpdate advances the hit flash
 * only while the pause event has not reported a pause. Subscriptions are made in Start and
 * disposed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

using ServerData;
using Network;
using Yarx;
using Yarx.Subjects;
using ServerSide.Time;
using GamePlay;
using Assets.Scripts.Common;



namespace GamePlay.BattleHUD
{
	[RequireComponent(typeof(Animator))]
	public class Crosshair : MonoBehaviour
	{
		[SerializeField]
		[Header("Shot effect")]
		public float _maxScale = 2.0f;
		[SerializeField]
		public float _stepScale = 0.1f;
		[SerializeField]
		public float _animateStepOutTime = 0.15f;
		[SerializeField]
		public float _animateStepInTime = 0.2f;
		[SerializeField]
		[Header("Hit effect")]
		private float _hitEffectInTime = 0.05f;
		[SerializeField]
		private float _hitStep = 0.3f;
		[SerializeField]
		private float _criticalHitStep = 0.3f;
		[SerializeField]
		private AnimationCurve _hitEffectOutTime;

		/// <summary>
		/// Shot pulse phases: Out grows the scale, In returns it to 1, None is idle.
		/// </summary>
		private enum StateE
		{
			None = 0,
			Out = 1,
			In = 2
		};

		private RectTransform Root;

		private CompositeDisposable _subscriptions;
		private Animator _animator;
		private float _scale = 1.0f;
		private float _lastScale = 1.0f;
		private float _currentAnimationTime = 0.0f;
		private float _hitEffectInTimer = 0.0f;
		private float _hitEffectOutTimer = 0.0f;
		/// <summary>
		/// Peak flash value carried between hits, so a new hit builds on what is still visible.
		/// </summary>
		private float _hitEffectValue = 0.0f;
		private bool _isGamePaused = false;
		private StateE _state = StateE.None;

		private void Start()
		{
			_animator = GetComponent<Animator>();
			Root = GetComponent<RectTransform>();

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>(Connector.EVENT_HIT, OnHpChanged));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ShootData>(Connector.EVENT_SHOOT, OnShoot));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(PauseButtonController.EVENT_PAUSE_STATE_CHANGED, OnPauseStateChanged));
		}

		private void OnShoot(ShootData shootData)
		{
			NextStep();
		}

		private void OnHpChanged(HpData data)
		{
			var player = Unit.GetPlayerUnit();
			if (player != null && data.OwnerId == player.Id && !data.IsDot)
			{
                _hitEffectInTimer = _hitEffectInTime;
                // Folds the current decay into the base: at 0.6 with the curve at 0.5, the new
                // ramp starts from 0.3 instead of jumping.
                _hitEffectValue = _hitEffectValue * _hitEffectOutTime.Evaluate(_hitEffectOutTime.GetDuration() - _hitEffectOutTimer);
				_animator.SetFloat("HitEffect", _hitEffectValue);
				_animator.SetBool("isHitTarget", true);
			}
		}

        private void OnPauseStateChanged(bool isPaused)
        {
            _isGamePaused = isPaused;
        }

		private void NextStep()
		{
			_state = StateE.Out;
			_currentAnimationTime = _animateStepOutTime;
			// Keeping the current scale lets rapid shots stack their pulses.
			_lastScale = _scale;
		}

		private void LateUpdate()
		{
            // While paused the flash freezes at its last value.
            if (!_isGamePaused)
            {
                UpdateHitEffect();
            }
		}

        /// <summary>
        /// Two phases: ramp up by _hitStep over _hitEffectInTime, then scale the peak by the curve
        /// over its duration. With both timers at zero the output is 0.
        /// </summary>
        private void UpdateHitEffect()
        {
            float value = 0.0f;

            if (_hitEffectInTimer > 0.0f)
            {
                _hitEffectInTimer = Mathf.Max(0.0f, _hitEffectInTimer - GameTime.DeltaTime);
                // With base 0.2, step 0.3, in-time 0.05 and 0.025 s left, the value is 0.2 +
                // 0.3·0.5 = 0.35, clamped to 0..1.
                value = Mathf.Clamp01(_hitEffectValue + _hitStep * (1.0f - _hitEffectInTimer / _hitEffectInTime));
                // At the end of the ramp the peak is stored and the decay phase begins.
                if (Mathf.Approximately(_hitEffectInTimer, 0.0f))
                {
                    _hitEffectValue = value;
                    _hitEffectOutTimer = _hitEffectOutTime.GetDuration();
                }
            }
            else if (_hitEffectOutTimer > 0.0f)
            {
                _hitEffectOutTimer = Mathf.Max(0.0f, _hitEffectOutTimer - GameTime.DeltaTime);
                // The curve is read by elapsed decay time, running from 0 up to its duration.
                value = _hitEffectValue * _hitEffectOutTime.Evaluate(_hitEffectOutTime.GetDuration() - _hitEffectOutTimer);
            }

            _animator.SetFloat("HitEffect", value);
        }

		private void UpdateShotEffect()
		{
			if (_currentAnimationTime <= 0.0f)
			{
				return;
			}

			_currentAnimationTime = Mathf.Max(0.0f, _currentAnimationTime - GameTime.DeltaTime);

			if (_state == StateE.Out)
			{
				// Progress counts down from 1 to 0, so the added scale falls from _stepScale to 0;
				// from scale 1 with step 0.1, the first frame gives about 1.1, kept within 1 and
				// _maxScale.
				float progress = _currentAnimationTime / _animateStepOutTime;
				float addScale = Mathf.Lerp(0, _stepScale, progress);
				_scale = Mathf.Min(Mathf.Max(1.0f, _lastScale + addScale), _maxScale);

				if (_currentAnimationTime <= 0.0f)
				{
					_state = StateE.In;
					_lastScale = _scale;
					_currentAnimationTime = _animateStepInTime;
				}
			}
			else if (_state == StateE.In)
			{
				float progress = _currentAnimationTime / _animateStepInTime;
				// As progress falls the scale moves from the Out result back to exactly 1.
				_scale = Mathf.Lerp(1.0f, _lastScale, progress);

				if (_currentAnimationTime <= 0.0f)
				{
					_state = StateE.None;
				}
			}

			Root.sizeDelta = Root.sizeDelta * _scale;
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
