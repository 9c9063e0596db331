/*
 * FogParams holds one linear fog setup, which can be read from RenderSettings, written back, or
 * blended. FogController keeps two of them: a top-down setup captured from the scene's fog in
 * Awake, and a first-person setup set in the inspector. Commands on the main stream either apply a
 * setup at once or start a blend from whatever fog is current. Update advances that blend in game
 * time over the length of _lerpCurve.
 */
using System;
using Yarx;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

[Serializable]
public struct FogParams
{
	public Color Color;
	public float StartDistance;
	public float EndDistance;

	public void FillFromSettings()
	{
	    Color = RenderSettings.fogColor;
		StartDistance = RenderSettings.fogStartDistance;
		EndDistance = RenderSettings.fogEndDistance;
	}

	public void Apply()
	{
		RenderSettings.fogColor = Color;
		// Apply also forces linear mode and turns fog on, since start and end distances affect
		// only linear fog.
		RenderSettings.fogMode = FogMode.Linear;
		RenderSettings.fogStartDistance = StartDistance;
		RenderSettings.fogEndDistance = EndDistance;
		RenderSettings.fog = true;
	}

	public static FogParams Lerp(FogParams a, FogParams b, float t)
	{
		// t is clamped first, so the unclamped lerps below never overshoot; for example, t = 1.2
		// yields b exactly.
		t = Mathf.Clamp01(t);
		var result = new FogParams
		{
			Color = Color.LerpUnclamped(a.Color, b.Color, t),
			StartDistance = Mathf.LerpUnclamped(a.StartDistance, b.StartDistance, t),
			EndDistance = Mathf.LerpUnclamped(a.EndDistance, b.EndDistance, t)
		};
		return result;
	}
}

namespace Tools
{
	public class FogController : MonoBehaviour
	{
	    public enum FogState
	    {
	        TopDown,
            FirstPerson
	    }

        public const string EVENT_SWITCH_FOG =  "FogController.SwitchFog";
	    public const string EVENT_START_LERP_FOG = "FogController.StartLerpFog";

        #region Variables
		[SerializeField]
		private FogParams _firstPersonFog;
		private FogParams _topDownFog = new FogParams();

		[SerializeField]
		private AnimationCurve _lerpCurve = AnimationCurve.Linear(0, 0, 1, 1);

		private FogParams _startParams = new FogParams();
		private FogParams _finishParams;

		/// <summary>
		/// MaxValue means no blend is running, so Update returns at once.
		/// </summary>
		private Single _timer = Single.MaxValue;
        CompositeDisposable _subscriptions;
        #endregion	

        #region Engine methods

        void Awake()
		{
			_topDownFog.FillFromSettings();
		}

	    void OnEnable()
	    {
            _subscriptions = new CompositeDisposable
	        {
                CommandsStreams.Main.Subscribe<FogState>(EVENT_SWITCH_FOG, SwitchFog),
                CommandsStreams.Main.Subscribe<FogState>(EVENT_START_LERP_FOG, StartLerp)
            };
	    }

        void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
	    #endregion

        private void SwitchFog(FogState fogState) 
		{
			// Resetting the timer stops any running blend, which would otherwise overwrite the
			// applied fog on the next frame.
			_timer = Single.MaxValue;
            _finishParams = fogState == FogState.TopDown ? _topDownFog : _firstPersonFog;
			_finishParams.Apply();
		}

        private void StartLerp(FogState fogState)
		{
			// The blend starts from the fog as it is now, so a blend started mid-blend continues
			// from its current point.
			_startParams.FillFromSettings();
			_finishParams = fogState == FogState.TopDown ? _topDownFog : _firstPersonFog;
			_timer = 0f;
		}

		private void Update()
		{
			// Only the curve's duration is read here; progress is the elapsed fraction of that
			// duration.
			var lerpDuration = Assets.Scripts.Common.Utils.GetDuration(_lerpCurve);
            if (_timer > lerpDuration)
            {
				return;
            }

			_timer += GameTime.DeltaTime;
			// Example: with a 1-second curve, a timer of 0.25 applies a quarter of the change. The
			// frame that pushes the timer past 1 applies the target exactly, and the frame after
			// that returns early.
			FogParams.Lerp(_startParams, _finishParams, _timer / lerpDuration).Apply();
		}
	}
}
