/*
 * Serializable settings for one named quality level: a minimal benchmarked FPS, the global shader
 * LOD, downscaling limits, and image effect, outline, shadow and solver iteration options, with
 * inspector defaults.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace UI
{
	[Serializable]
	public class CustomQualitySetting
	{
		public string QualityLevelName = "Fast";
		public int MinimalBenchmarkedFPS;

		public int GlobalShaderLOD;

		[UsedImplicitly]
		public bool IsDownscalable;
		[UsedImplicitly]
		public int MinimalDownscalableDPI = 300;
		[UsedImplicitly]
		public Vector2 MinResolution = new Vector2(800, 550);

		public bool EnableImageEffect = true;
		public bool EnableBestOutline = true;

		public bool DisableShadows;
		public int SolverIterations = 5;
		public ShadowSource.Resolution ShadowResolution = ShadowSource.Resolution.Resolution2048x2048;
	}
}
