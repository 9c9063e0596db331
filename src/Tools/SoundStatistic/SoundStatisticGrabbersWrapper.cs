/*
 * Keeps its game object across scene loads and destroys the volume grabber's object once that
 * grabber raises SoundVolumeStatisticGrabber.OnSent.
 */
using UnityEngine;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Tools.SoundStatistic {
    public class SoundStatisticGrabbersWrapper : MonoBehaviour
    {
        [SerializeField] private SoundVolumeStatisticGrabber _soundVolumeGrabber;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            CommandsStreams.Main.Subscribe("SoundVolumeStatisticGrabber.OnSent", OnVolumeStatsSent).WhileAlive(this);
        }

        private void OnVolumeStatsSent()
        {
            Destroy(_soundVolumeGrabber.gameObject);
        }
    }
}
