/*
 * Shows the PvP challenge's reward table and a countdown to the challenge end. InitWithContext
 * fills three rows once, one per podium place, with a rating value and a medal amount. Update
 * redraws the timer every frame from the server-side clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UI.Screens.Campaign;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;
using Time = ServerSide.UserInfoComponents.TimeManager;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PvpChallenge
{
    [UiScreen(Type = ScreenType.PvpInfo)]
    public class PvpChallenge : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _timer;
        /// <summary>
        /// Expects at least three rows, one for each of places 1 to 3 in order.
        /// </summary>
        [SerializeField] private List<Row> _rows;
        
        private UserInfo _userInfo;
        private Storage _storage;

        [Serializable]
        public class Row
        {
            public Text RatingValue;
            public Text MedalsValue;
        }
        
        public void InitWithContext(object context)
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();

            var baseRating = _storage.FightSettings.RatingBase;
            var procents = _storage.PvpSettings.RatingCoef;
            
            // Rating per place is the base rating times that place's coefficient, rounded, e.g.
            // 1000 × 0.15 gives 150. Medals are the amount of the first reward entry for the
            // place.
            UpdateRow(_rows[0], Mathf.RoundToInt(baseRating * procents.Position1), _storage.PvpChallenges.Rewards.Place1.First().Amount);
            UpdateRow(_rows[1], Mathf.RoundToInt(baseRating * procents.Position2), _storage.PvpChallenges.Rewards.Place2.First().Amount);
            UpdateRow(_rows[2], Mathf.RoundToInt(baseRating * procents.Position3), _storage.PvpChallenges.Rewards.Place3.First().Amount);
        }

        private void UpdateRow(Row row, int rating, int medals)
        {
            row.RatingValue.text = rating.ToString();
            row.MedalsValue.text = medals.ToString();
        }

        private void Update()
        {
            // Remaining time is the challenge end, converted from unix time, minus the time
            // manager's current time.
            var time = Utils.CreateFromUnixTime(_userInfo.PvpChallenge.TimeEnd.CurrentValue) - Time.Get().Now;
            // Once the end has passed, the timer keeps its last shown value instead of going
            // negative.
            if (time.TotalSeconds > 0)
            {
                _timer.text = time.ToHoursMinutesSecondsTimerString();
            }
        }
    }
}
