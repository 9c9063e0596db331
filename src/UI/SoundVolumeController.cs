/*
 * Moves an AudioSource's volume along an animation curve over time, frame by frame, and restarts
 * from the curve's beginning if a run is already in progress.
 */
using System.Collections;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI
{
    public class SoundVolumeController : MonoBehaviour
    {
        #region Unity

        [SerializeField]
        private AudioSource _source;

        [SerializeField]
        private AnimationCurve _volumeCurve;

        #endregion

        private Coroutine _updateVolumeCoroutine;

        #region API

        [UsedImplicitly]
        public void StartChangeVolumeByCurve()
        {
            // Stopping the previous run keeps two coroutines from writing the volume at the same
            // time.
            if (_updateVolumeCoroutine != null)
            {
                StopCoroutine(_updateVolumeCoroutine);
            }

            _updateVolumeCoroutine = StartCoroutine(UpdateVolume(_volumeCurve));
        }

        #endregion

        #region Misc

        private IEnumerator UpdateVolume(AnimationCurve volumeCurve)
        {
            var duration = Assets.Scripts.Common.Utils.GetDuration(volumeCurve);

            var currentTime = 0f;
            while (currentTime < duration)
            {
                // Time advances before sampling, so the first frame samples deltaTime instead of
                // 0. The last sample can fall past the duration, where the curve's own
                // extrapolation gives the value.
                currentTime += Time.deltaTime;
                var currentVolume = volumeCurve.Evaluate(currentTime);
                _source.volume = currentVolume;
                yield return null;
            }
        }

        #endregion
    }
}
