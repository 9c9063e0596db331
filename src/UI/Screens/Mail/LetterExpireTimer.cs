/*
 * Refreshes a SetPhrase label each frame with the time left until ExpireDate, clamped at zero.
 * While at least one whole day remains, it shows the day count through the "LetterExpireDays"
 * phrase; otherwise it shows the game's time string.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Mail {
    [RequireComponent(typeof(SetPhrase))]
    public class LetterExpireTimer : MonoBehaviour {
        public DateTime ExpireDate;

        private Storage _storage;
        private SetPhrase _expirePhrase;
        private void Start() {
            _storage = Storage.GetStorage();
            _expirePhrase = GetComponent<SetPhrase>();
        }

        private void Update() {
            var now = TimeManager.Get().Now;
            var timeRest = ExpireDate > now
                ? ExpireDate - now
                : TimeSpan.Zero;
            // Truncates: 2 days 5 hours gives 2, while 20 hours gives 0 and switches to the time
            // string.
            int daysRest = (int) timeRest.TotalDays;

            _expirePhrase.UpdatePhrase(daysRest > 0
                ? _storage.GetPhrase("LetterExpireDays").F(daysRest)
                : timeRest.ToGameString(false));
        }
    }
}
