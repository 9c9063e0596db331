using System;
using UnityEngine;

namespace UI.Screens
{
    public static class MediaPlayerExtentions
    {
        /// <summary>
        /// Restarts playback from the beginning. Exceptions are logged instead of thrown.
        /// </summary>
        public static void SafePlay(this MediaPlayerCtrl player)
        {
            try
            {
                player.SeekTo(0);
                player.Play();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.Message);
            }
        }
    }
}
