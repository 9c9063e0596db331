/*
 * Posts a sound event name to the main command stream for the sound manager. This happens on Awake
 * or OnEnable when those flags are set, or on demand through either Play overload.
 */
using UnityEngine;

namespace GamePlay.Audio
{
    public class PlayBySoundManager : MonoBehaviour
    {
        [SerializeField]
        private bool _playOnAwake;

        [SerializeField]
        private bool _playOnEnable;

        [SerializeField]
        private bool _dontPlayIfDisabled;

        [SerializeField]
        private string _eventName;

        private void Awake()
        {
            if (_playOnAwake)
            {
                Play();
            }
        }

        private void OnEnable()
        {
            if (_playOnEnable)
            {
                Play();
            }
        }

        public void Play()
        {
            Play(_eventName);
        }

        public void Play(string eventName)
        {
            // activeSelf reads only this object's own flag, so an object under an inactive parent
            // still posts the event.
            if (_dontPlayIfDisabled
                && !gameObject.activeSelf)
            {
                return;
            }

            CommandsStreams.Main.OnNext("SoundManager.EventSound", eventName);
        }
    }
}
