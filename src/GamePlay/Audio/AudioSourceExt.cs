namespace GamePlay.Audio
{
    using System;
    using System.Collections;
    using UnityEngine;

    public static class AudioSourceExt
    {
        public static void PlayRestricted(this AudioSource audioSource)
        {
            // An inactive or disabled source is skipped completely, so muted UI sources never
            // start.
            if (!audioSource.isActiveAndEnabled)
            {
                return;
            }

            // A SoundRestrictor on the same object, if there is one, decides whether the sound
            // plays.
            var restrictor = audioSource.GetComponent<SoundRestrictor>();
            if (restrictor == null)
            {
                audioSource.Play();
                return;
            }

            restrictor.RestrictedPlay();
        }

        /// <summary>
        /// With ignoreRestrictor the sound plays even where a SoundRestrictor would hold it back;
        /// an inactive or disabled source is still skipped.
        /// </summary>
        public static void PlayRestricted(this AudioSource audioSource, bool ignoreRestrictor)
        {
            if (!ignoreRestrictor)
            {
                PlayRestricted(audioSource);
                return;
            }

            if (audioSource.isActiveAndEnabled)
            {
                audioSource.Play();
            }
        }

        /// <summary>
        /// Coroutine body: plays the source, waits while it plays and then hands it to onStop.
        /// </summary>
        public static IEnumerator PlayRestrictedWithCallbackOnStop(this AudioSource audioSource, Action<AudioSource> onStop)
        {
            audioSource.PlayRestricted();
            yield return new WaitWhile(() => audioSource.isPlaying);
            onStop(audioSource);
        }

        public static void StopRestricted(this AudioSource audioSource)
        {
            var restrictor = audioSource.GetComponent<SoundRestrictor>();
            if (restrictor == null)
            {
                audioSource.Stop();
                return;
            }

            restrictor.RestrictedStop();
        }
    }
}
