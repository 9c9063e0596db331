/*
 * Holds a fog color with start and end distances for a level view and for a steep downward view.
 * It picks distances between the two according to how far the camera looks down.
 * UpdateFogDensityByAngle applies one setting at the current camera pitch. Lerp blends two
 * settings by first resolving each for the pitch and then mixing them by time.
 */
using System;
using UnityEngine;

namespace Tools
{
	[Serializable]
	public struct FogSettings
	{
		public Color Color;
		public float StartDistanceHorizontal;
		public float EndDistanceHorizontal;
		public float StartDistanceVertical;
		public float EndDistanceVertical;

		private float _angle45;

		public void FillFromGame()
		{
			Color = RenderSettings.fogColor;
			// Both distance pairs receive the current fog, so a setting filled this way looks the
			// same at any pitch.
			StartDistanceVertical = StartDistanceHorizontal = RenderSettings.fogStartDistance;
			EndDistanceVertical = EndDistanceHorizontal = RenderSettings.fogEndDistance;
		}

		public void UpdateFogDensityByAngle(Camera camera)
		{
			var lerpTime = GetPercentFromHorizontalToVertical45(camera);
			var startDistance = Mathf.Lerp(StartDistanceHorizontal, StartDistanceVertical, lerpTime);
			var endDistance = Mathf.Lerp(EndDistanceHorizontal, EndDistanceVertical, lerpTime);

			RenderSettings.fogColor = Color;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = startDistance;
			RenderSettings.fogEndDistance = endDistance;
		}

		public static void Lerp(FogSettings from, FogSettings to, float normalizedTime, Camera camera)
		{
			// The color is blended by time alone and does not depend on pitch.
			var lerpedFogColor = Color.Lerp(from.Color, to.Color, normalizedTime);

			var lerpTime = GetPercentFromHorizontalToVertical45(camera);
			var lerpedFromStartDistance = Mathf.Lerp(from.StartDistanceHorizontal, from.StartDistanceVertical, lerpTime);
			var lerpedFromEndDistance = Mathf.Lerp(from.EndDistanceHorizontal, from.EndDistanceVertical, lerpTime);
            var lerpedToStartDistance = Mathf.Lerp(to.StartDistanceHorizontal, to.StartDistanceVertical, lerpTime);
            var lerpedToEndDistance = Mathf.Lerp(to.EndDistanceHorizontal, to.EndDistanceVertical, lerpTime);

            var finalLerpedStartDistance = Mathf.Lerp(lerpedFromStartDistance, lerpedToStartDistance, normalizedTime);
            var finalLerpedEndDistance = Mathf.Lerp(lerpedFromEndDistance, lerpedToEndDistance, normalizedTime);

			RenderSettings.fogColor = lerpedFogColor;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = finalLerpedStartDistance;
			RenderSettings.fogEndDistance = finalLerpedEndDistance;
		}

		private static float GetPercentFromHorizontalToVertical45(Camera camera)
		{
			// The dot product of two unit vectors is the cosine of the angle between them, here
			// between forward and straight down.
			var cosDown = Vector3.Dot(camera.transform.forward, Vector3.down);
			var cos45 = Mathf.Cos(45f * Mathf.Deg2Rad);
			// The cosine is divided by cos 45 degrees, about 0.707, and clamped. Looking level
			// gives 0, and looking 30 degrees below level gives 0.5 / 0.707, about 0.71. Anything
			// within 45 degrees of straight down gives 1, and Abs makes looking up count the same
			// as looking down.
			return Mathf.Clamp01(Mathf.Abs(cosDown / cos45));
		}
	}
}
