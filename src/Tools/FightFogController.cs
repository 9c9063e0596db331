/*
 * Changes the fog when a different scene object from FogScenes becomes active. The first switch
 * takes that scene's settings at once; later switches blend from the current settings over
 * SwitchFogTime. Outside a blend, LateUpdate reapplies the current settings every frame so that
 * the fog follows the camera's pitch.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Tools
{
	public class FightFogController : MonoBehaviour
	{
		public FogSceneSettings[] FogScenes;
		public float SwitchFogTime = 0.5f;

		private FogSettings _currentFogSettings;
		private GameObject _lastActiveScene;
		private Camera _gameCamera;
		private Boolean _isSwitchingFog;

		private void Awake()
		{
		    _currentFogSettings.FillFromGame();
			// The camera comes from a stream keyed by the camera manager's event name. While it is
			// null, LateUpdate stops after tracking scenes and applies no fog by angle.
			_gameCamera = Assets.Scripts.Common.Utils.GetFromStream<Camera>("TopDownCameraManager.EventGetCamera");
		}

		private void ChangeFogScene(FogSettings fogSettings)
		{
			if (_lastActiveScene == null)
			{
				_currentFogSettings = fogSettings;
			}
			else
			{	
				StartCoroutine(SwitchFogSettings(_currentFogSettings, fogSettings, SwitchFogTime));
			}
		}

		private IEnumerator SwitchFogSettings(FogSettings from, FogSettings to, float lerpTime)
		{
			_isSwitchingFog = true;

			var time = 0f;
			// The last step can push t past 1. FogSettings.Lerp uses the clamped Color.Lerp and
			// Mathf.Lerp, so that frame lands exactly on the target.
			while(time <= lerpTime)
			{
				time += Time.deltaTime;
				FogSettings.Lerp(from, to, time / lerpTime, _gameCamera);
				yield return null;
			}

			_currentFogSettings = to;
			_isSwitchingFog = false;
		}

		private void LateUpdate()
		{
			foreach (var fogScene in FogScenes)
			{
				// Only the first active scene is used; its fog is applied when it differs from the
				// scene already in use.
				if (fogScene.Scene.activeInHierarchy)
				{
					if (_lastActiveScene != fogScene.Scene)
					{
						ChangeFogScene(fogScene.FogSettings);
						_lastActiveScene = fogScene.Scene;
					}
					break;
				}
			}

			if (_gameCamera == null)
			{
				return;
			}

			// During a blend the coroutine owns the fog, so the per-frame angle update waits until
			// it ends.
			if (!_isSwitchingFog && _lastActiveScene != null)
			{
				_currentFogSettings.UpdateFogDensityByAngle(_gameCamera);
			}
		}
	}
}
