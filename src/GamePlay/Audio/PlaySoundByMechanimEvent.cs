/*
 * Plays a configured audio source when PlaySound is called, unless a network server is active in
 * this process or no source is set.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Audio
{
    public class PlaySoundByMechanimEvent : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _audioSource;

        [UsedImplicitly]
        public void PlaySound()
        {
            if (NetworkServer.active)
            {
                return;
            }

            if (_audioSource != null)
            {
                _audioSource.PlayRestricted();
            }
        }
    }
}
