/*
 * Disables the attached AudioSource while the aiming-status event reports true, and enables it
 * again when the event reports false.
 */
using Yarx;
using Yarx.Extentions;
using UnityEngine;

namespace GamePlay.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class SlowMotionAudioSourceInterrupter : MonoBehaviour
    {
        private AudioSource _sourceToDisable;
        private void Awake()
        {
            _sourceToDisable = GetComponent<AudioSource>();
            CommandsStreams.Main.Subscribe<bool>("ClientFireController.EventAimingChangeStatus", OnSlowMotionStateChanged).WhileAlive(this);
        }

        private void OnSlowMotionStateChanged(bool isActive)
        {
            // Disabling an AudioSource component stops its output, and enabling it again does not
            // restart playback.
            _sourceToDisable.enabled = !isActive;
        }
    }
}
