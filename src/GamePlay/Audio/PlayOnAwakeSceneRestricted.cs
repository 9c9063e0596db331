/*
 * Plays an AudioSource in Start only when the current scene matches one of the listed names. Awake
 * turns playOnAwake off so that the scene check decides whether it plays.
 */
using Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GamePlay.Audio
{
    public class PlayOnAwakeSceneRestricted : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private List<string> _allowedScenes = new List<string>();

        private void Awake()
        {
            _audioSource.playOnAwake = false;
        }

        private void Start()
        {
            // With an empty list, Any returns false and the source never plays.
            bool allowPlay = _allowedScenes.Any(scene => Singleton<ProxySceneLoader>.Instance.IsAtScene(scene));
            if (allowPlay)
            {
                _audioSource.Play();
            }
        }
    }
}
