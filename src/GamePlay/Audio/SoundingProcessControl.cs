/*
 * Public methods publish SoundManager.EventSoundingProcess with the process chosen in the
 * Inspector, passing true to start it and false to stop it.
 */
namespace GamePlay.Audio
{
    using BaseScene;
    using UnityEngine;

    public class SoundingProcessControl : MonoBehaviour
    {
        [SerializeField]
        private SoundManager.SoundingProcessE _soundingProcess;

        public void StartSoundingProcess()
        {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", _soundingProcess, true);
        }

        public void StopSoundingProcess()
        {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", _soundingProcess, false);
        }
    }
}
