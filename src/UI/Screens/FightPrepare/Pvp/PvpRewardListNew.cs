/*
 * Fills the PvP reward panel on each enable. The rating for each of the top three places is
 * RatingBase times that place's coefficient. The medals for each place come from the first reward
 * entry for that place. Every frame it refreshes the text showing the time left in the PvP
 * challenge.
 */
using System.Linq;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Pvp
{
    public class PvpRewardListNew : MonoBehaviour
    {
        [SerializeField] Text _firstPlaceRating;
        [SerializeField] Text _secondPlaceRating;
        [SerializeField] Text _thirdPlaceRating;

        [SerializeField] Text _firstPlaceMedals;
        [SerializeField] Text _secondPlaceMedals;
        [SerializeField] Text _thirdPlaceMedals;

        [SerializeField] Text _challengeTimerText;

        UserInfo _userInfo;

        void OnEnable()
        {
            _userInfo = UserInfo.GetUserInfo();
            var storage = ServerData.Storage.GetStorage();

            var ratingBase = storage.FightSettings.RatingBase;
            var coef = storage.PvpSettings.RatingCoef;

            // Rounded to the nearest integer; for example, a RatingBase of 100 with a coefficient
            // of 0.37 shows 37.
            _firstPlaceRating.text = (Mathf.RoundToInt(ratingBase * coef.Position1)).ToString();
            _secondPlaceRating.text = (Mathf.RoundToInt(ratingBase * coef.Position2)).ToString();
            _thirdPlaceRating.text = (Mathf.RoundToInt(ratingBase * coef.Position3)).ToString();

            // First() throws InvalidOperationException if a place has no reward entries.
            _firstPlaceMedals.text = Mathf.RoundToInt(storage.PvpChallenges.Rewards.Place1.First().Amount).ToString();
            _secondPlaceMedals.text = Mathf.RoundToInt(storage.PvpChallenges.Rewards.Place2.First().Amount).ToString();
            _thirdPlaceMedals.text = Mathf.RoundToInt(storage.PvpChallenges.Rewards.Place3.First().Amount).ToString();
        }

        void Update()
        {
            var timeLeft = Assets.Scripts.Common.Utils.CreateFromUnixTime(_userInfo.PvpChallenge.TimeEnd.CurrentValue) - TimeManager.Get().Now;
            // Once the end time has passed, the text is no longer updated and keeps its last
            // value.
            if (timeLeft.TotalSeconds > 0)
            {
                _challengeTimerText.text = Assets.Scripts.Common.Utils.ToHoursMinutesSecondsTimerString(timeLeft);
            }
        }
    }
}
