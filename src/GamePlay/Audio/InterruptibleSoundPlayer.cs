/*
 * Restarts an AudioSource from the beginning on each Play call, and keeps one watching coroutine
 * per source, removing it from the map when that source reports its end.
 */
using Assets.Scripts.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Audio
{
    public class InterruptibleSoundPlayer : MonoBehaviour
    {
        private Dictionary<AudioSource, Coroutine> _sourcesPlayingNow = new Dictionary<AudioSource, Coroutine>();

        public void Play(AudioSource audioSource)
        {
            if (audioSource == null)
            {
                Debug.LogWarning("Trying to play null audiosource");
                return;
            }

            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            var oldCoroutine = _sourcesPlayingNow.GetValueAlways(audioSource, null);
            if (oldCoroutine != null)
            {
                // The old entry has to be removed before Add, because Dictionary.Add throws on a
                // key that is already present.
                _sourcesPlayingNow.Remove(audioSource);
                StopCoroutine(oldCoroutine);
            }

            // The coroutine calls OnAudioSourceEnd with the source, which removes the map entry.
            var newCoroutine = StartCoroutine(audioSource.PlayRestrictedWithCallbackOnStop(OnAudioSourceEnd));
            _sourcesPlayingNow.Add(audioSource, newCoroutine);
        }

        public void StopAllSources()
        {
            foreach (AudioSource source in _sourcesPlayingNow.Keys)
            {
                source.Stop();
            }
            _sourcesPlayingNow.Clear();

            // Stopping the coroutines after clearing the map stops the watchers of the sources
            // that were just stopped.
            StopAllCoroutines();
        }

        private void OnAudioSourceEnd(AudioSource stoppedAudioSource)
        {
            _sourcesPlayingNow.Remove(stoppedAudioSource);
        }
    }
}
