/*
 * Crossfades globally between audio mixer snapshots. The static constructor creates a persistent
 * GameObject that hosts the single instance. Init must run before the first ToSnapshot, and later
 * Init calls are ignored. Each request zeroes every snapshot except the current one, then a
 * coroutine blends the weights from the current snapshot to the target over unscaled time. A new
 * request stops any blend that is still running.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace BaseScene
{
	public sealed class SnapshotsSwitcher : MonoBehaviour
	{
		#region Singletone
		private static readonly SnapshotsSwitcher _instance;
		/// <summary>
		/// Runs on first use of the type, so the host object exists before Init.
		/// </summary>
		static SnapshotsSwitcher()
		{
			var instanceObject = new GameObject("SnapshotsSwitcher");
			UnityEngine.Object.DontDestroyOnLoad(instanceObject);
			_instance = instanceObject.AddComponent<SnapshotsSwitcher>();
		} 
		#endregion

		private static bool _initialized;

		private AudioMixer _audioMixer;
		private AudioMixerSnapshot[] _allSnapshots;
		private AudioMixerSnapshot _currentSnapshot;

		private Coroutine _toSnapshotCoRoutine;

		public static void Init(AudioMixer audioMixer, AudioMixerSnapshot[] allSnapshots, AudioMixerSnapshot currentSnapshot)
		{
			if (_initialized)
				return;

			_instance._audioMixer = audioMixer;
			_instance._allSnapshots = allSnapshots;
			_instance._currentSnapshot = currentSnapshot;

			_initialized = true;
		}

		public static void ToSnapshot(AudioMixerSnapshot to, float duration)
		{
			_instance.ToSnapshotInternal(to, duration);
		}

		private void ToSnapshotInternal(AudioMixerSnapshot to, float duration)
		{
			// The current snapshot is updated as soon as a blend starts, so asking for the same
			// target mid-blend is ignored.
			if (_currentSnapshot == to)
				return;

			if (_toSnapshotCoRoutine != null)
				StopCoroutine(_toSnapshotCoRoutine);

			var priorSnapShots = _allSnapshots.Where(s => s != _currentSnapshot).ToArray();
			// Instantly gives weight 0 to every snapshot other than the current one, so only the
			// two snapshots in the blend carry weight.
			_audioMixer.TransitionToSnapshots(priorSnapShots, new float[priorSnapShots.Length], 0);
			_toSnapshotCoRoutine = StartCoroutine(FromToTransitionRoutine(_currentSnapshot, to, duration));
			_currentSnapshot = to;
		}

		private System.Collections.IEnumerator FromToTransitionRoutine(AudioMixerSnapshot from, AudioMixerSnapshot to, float duration)
		{
			var snapshots = new AudioMixerSnapshot[2] { from, to };
			var weights = new float[2];
			var time = 0f;
			while (time < duration)
			{
				// With duration 2 and time 0.5 the parameter is 0.25, giving weights 0.75 for the
				// old snapshot and 0.25 for the new one. A duration of 0 or less skips the loop
				// and jumps to the final weights.
				UpdateSnapshotTransition(snapshots, weights, Mathf.Lerp(0, 1, time / duration));
				// Unscaled time keeps the blend going while Time.timeScale is 0.
				time += Time.unscaledDeltaTime;
				yield return null;
			}
			UpdateSnapshotTransition(snapshots, weights, 1);
		}

		private void UpdateSnapshotTransition(AudioMixerSnapshot[] snapshots, float[] weights, float parameter)
		{
			// The two weights always sum to 1.
			weights[0] = 1 - (weights[1] = parameter);
			_audioMixer.TransitionToSnapshots(snapshots, weights, 0);
		}
	}

	public static class AudioMixerSnapshotExtension
	{
		public static void ToSnapshot(this AudioMixerSnapshot to, float duration)
		{
			SnapshotsSwitcher.ToSnapshot(to, duration);
		}
	}
}
