/*
 * Shows the countdown as one digit image. Init loads the TimerDigits asset from Resources, and
 * SetTime picks the sprite for the seconds part of the time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Pvp
{
    public class PvpCountdownTimerView : MonoBehaviour
    {
        [SerializeField] Image _digitPlaceholderImage;

        TimerDigits _timerDigits;

        public void Init()
        {
            _timerDigits = Resources.Load<TimerDigits>("UI/Icons/TimerDigits");
        }

        public void SetTime(TimeSpan timeSpan)
        {
            var amountOfDigits = _timerDigits.DigitSprites.Length;

            // Takes the seconds modulo the sprite count. With 10 sprites, 0:00:13 shows sprite 3,
            // and Init must have run before this.
            var digitSprite = _timerDigits.DigitSprites[timeSpan.Seconds % amountOfDigits];
            _digitPlaceholderImage.sprite = digitSprite;
        }
    }
}
