/*
 * Plays or stops sounds by identifier from a list of settings. Each setting either names an audio
 * source or, with no source, sends the identifier to the sound manager's battle sound commands on
 * the main stream. PlaySound uses the first matching setting, PlayRandomSound picks evenly among
 * all settings that share the identifier, and StopSound acts on the first match only. Null
 * settings are ignored, and the play calls are skipped while a network server is active.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Audio
{
    public class PlaySoundsByMechanimEvent : MonoBehaviour
    {
        [SerializeField]
        private List<Setting> _settings;

        [UsedImplicitly]
        public void PlaySound(string identifier)
        {
            if (NetworkServer.active)
            {
                return;
            }

            PlaySound(identifier, 0);
        }

        [Serializable]
        public class Setting
        {
            public string Identifier;
            [Tooltip("If AudioSource is missing will try to play by SoundManager")]
            public AudioSource AudioSource;
        }

        /// <summary>
        /// Acts on the first matching setting only, so later settings with the same identifier keep
        /// playing.
        /// </summary>
        [UsedImplicitly]
        public void StopSound(string identifier)
        {
            foreach (var setting in _settings)
            {
                if (setting == null || setting.Identifier != identifier)
                {
                    continue;
                }
                
                if (setting.AudioSource == null)
                {
                    CommandsStreams.Main.OnNext("SoundManager.BattleSoundEvents.Stop", identifier);
                }
                else
                {
                    setting.AudioSource.StopRestricted();
                }

                break;
            }
        }

        [UsedImplicitly]
        public void PlayRandomSound(string identifier)
        {
            if (NetworkServer.active)
            {
                return;
            }

            // Counts the matching settings so that a random serial can choose among them; with no
            // match, nothing plays.
            var validSettings = 0;
            foreach (var setting in _settings)
            {
                if (setting == null || setting.Identifier != identifier)
                {
                    continue;
                }

                validSettings++;
            }

            if (validSettings > 0)
            {
                PlaySound(identifier, UnityEngine.Random.Range(0, validSettings));
            }
        }

        /// <summary>
        /// Plays the match whose zero-based position among matching settings equals serial. Serial
        /// drops by one at each match, and the first match that takes it below zero is used.
        /// Example: serial 1 skips the first match (1 to 0) and plays the second (0 to -1).
        /// </summary>
        private void PlaySound(string identifier, int serial)
        {
            for (var index = 0; index < _settings.Count; index++)
            {
                var setting = _settings[index];
                if (setting == null || setting.Identifier != identifier)
                {
                    continue;
                }

                serial--;
                if (serial >= 0)
                {
                    continue;
                }

                if (setting.AudioSource == null)
                {
                    CommandsStreams.Main.OnNext("SoundManager.BattleSoundEvents.Play", identifier);
                }
                else
                {
                    setting.AudioSource.PlayRestricted();
                }

                break;
            }
        }
    }
}
