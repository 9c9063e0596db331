/*
 * Plays a random sound from the base player either one frame after being enabled or when disabled,
 * as chosen in the inspector. When played after enabling, the sound's follower stays on. When
 * played on disable, the sound stays where this object was and does not follow it.
 */
using System.Collections;

using UnityEngine;

namespace GamePlay.Audio
{
    public class RandomSoundPlayer : RandomSoundPlayerBase
    {
        [SerializeField]
        private StartTime _startTime;

        private int _enableFrameIndex;

        public override bool RequiresManualStart
        {
            get { return false; }
        }

        private void OnEnable()
        {
            _enableFrameIndex = Time.frameCount;
            if (_startTime == StartTime.OnEnable)
            {
                StartCoroutine(PlayOnNextFrameIfEnabled());
            }
        }

        private IEnumerator PlayOnNextFrameIfEnabled()
        {
			yield return null;

			Play(true);
        }

        private void OnDisable()
        {
            // An enable and disable in the same frame play nothing on disable.
            bool wasEnableandDisablingInOneFrame = _enableFrameIndex == Time.frameCount;

            if (_startTime == StartTime.OnDisable && !wasEnableandDisablingInOneFrame)
            {
                Play(false);
            }
        }

        private enum StartTime
        {
            OnEnable,
            OnDisable
        }
    }
}
