/*
 * Plays one randomly chosen clip from a list through a fixed audio source when PlaySound is
 * called, and skips the call while a network server is active.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Audio
{
    public class PlayRandomSoundByMechanimEvent : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private List<AudioClip> _audioClips;

        [UsedImplicitly]
        public void PlaySound()
        {
            if (NetworkServer.active)
            {
                return;
            }

            // A missing source or an empty clip list does nothing.
            if (_audioSource == null || _audioClips.Count <= 0)
            {
                return;
            }

            _audioSource.clip = Assets.Scripts.Common.Utils.GetRandom(_audioClips);
            _audioSource.PlayRestricted();
        }
    }
}
