namespace GamePlay.Audio
{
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
