/*
 * Shows a countdown only in the last seconds of a PvP match: SetRemainTime displays the value and
 * requests a warning sound when it is between 1 and the configured warning time, and hides the
 * container otherwise.
 */
using ServerData;

using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
    public class WarningTimer : MonoBehaviour
    {
        public GameObject TimerContainer;
        public Text Timer;

        private int _warningTime;

        private void Awake()
        {
            _warningTime = Storage.GetStorage().PvpSettings.WarningTime;
        }

        public void SetRemainTime(int seconds)
        {
            var isValid = _warningTime >= seconds && seconds > 0;
            if (isValid)
            {
                Timer.text = seconds.ToString();
                CommandsStreams.Main.OnNext("SoundManager.EventSound", "OnPvpWarningSecondPass");
            }
            TimerContainer.SetActive(isValid);
        }
    }
}
