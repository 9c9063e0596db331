/*
 * Animates the PvP rating bar and its two counters inside one league's range. ShowProgress stores
 * the rating and the deltas, UpdateValues picks a duration scale from the size of the change, and
 * coroutines then resize the bar segments and count the label text up to the final values. The
 * two-league ShowProgress handles a promotion: it first fills the old league to its maximum, then
 * opens the NewLeague screen and, after that screen closes, animates inside the new league. After
 * the rating is shown, ShowPvpRewards opens the daily and challenge reward screens, at most once
 * per component instance.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Time = ServerSide.Time;

namespace UI.Screens.MissionRewards
{
    [RequireComponent(typeof(Animator))]
    public class RatingProgressbar : MonoBehaviour
    {
        [SerializeField] private Text _ratingValueLabel;
        [SerializeField] private Text _ratingDeltaLabel;
        [SerializeField] private RectTransform _background;
        [SerializeField] private RectTransform _progressValue;
        [SerializeField] private RectTransform _positiveDiff;
        [SerializeField] private RectTransform _negativeDiff;
        /// <summary>
        /// Gains and losses use separate curves for bar growth; _textSpeed sets the counter
        /// duration, and _durationScale turns the absolute rating change into a multiplier for both
        /// durations.
        /// </summary>
        [SerializeField] private AnimationCurve _showingSpeed;
        [SerializeField] private AnimationCurve _negativeShowingSpeed;
        [SerializeField] private AnimationCurve _textSpeed;
        [SerializeField] private AnimationCurve _durationScale;
        private int _currentRating;
        private int _ratingDelta;
        /// <summary>
        /// Can differ from _ratingDelta: after a promotion the bar moves only inside the new
        /// league, while the text still counts the whole change.
        /// </summary>
        private int _textRatingDelta;
        /// <summary>
        /// Stops the league screen and the reward screens from opening twice on this instance.
        /// </summary>
        private bool _wasShownBefore;

        /// <summary>
        /// Promotion example: old league max 1000, new league min 1000, final rating 1040, delta
        /// 60. The old league animates from 980 to 1000 (diff 20); after the wait, the new bar
        /// grows by 40 from its minimum while the labels count the full 60, from 980 to 1040.
        /// </summary>
        public void ShowProgress(Leagues currentLeague, Leagues previousLeague, int finalRating, int ratingDelta)
        {
            // Only a higher league number counts as a promotion; equal or lower leagues take the
            // single-league path.
            if (currentLeague.League > previousLeague.League)
            {
                var ratingBorder = finalRating - ratingDelta;
                var ratingDiff = previousLeague.RatingMax - ratingBorder;
                var scale = _durationScale.Evaluate(Mathf.Abs(ratingDiff));
                // The wait matches the counter duration of the first animation.
                var waitTime = _textSpeed.GetDuration() * scale;
                ShowProgress(previousLeague, previousLeague.RatingMax, ratingDiff, ratingDiff);
                var currentCounter = finalRating - currentLeague.RatingMin;
                StartCoroutine(ShowProgressAndNewLeagueScreen(currentLeague, finalRating, currentCounter, ratingDelta, waitTime));
            }
            else
            {
                ShowProgress(currentLeague, finalRating, ratingDelta, ratingDelta);
                ShowPvpRewards();
            }
        }

        private IEnumerator ShowProgressAndNewLeagueScreen(Leagues league, int currentRating, int ratingDelta, int textDelta, float waitTime)
        {
            // Unscaled real time, plus one second after the first animation.
            yield return new WaitForSecondsRealtime(waitTime + 1);
            if (!_wasShownBefore)
            {
                UIManager.OpenScreen(ScreenType.NewLeague, Utils.WrapToContext(league), false);
                // Polls once per frame until the NewLeague screen is no longer open.
                while (UIManager.GetOpenedScreens().Contains(ScreenType.NewLeague))
                {
                    yield return null;
                }
            }
            
            ShowProgress(league, currentRating, ratingDelta, textDelta);
            ShowPvpRewards();
        }

        /// <summary>
        /// Opens PvpDailyRewards when rewards were received. When a challenge reward exists, it
        /// queues PvpChallengeReward behind NewLeague and PvpDailyRewards.
        /// </summary>
        private void ShowPvpRewards()
        {
            if (_wasShownBefore)
            {
                return;
            }
            
            var userInfo = UserInfo.GetUserInfo();
            var pvpRewards = userInfo.ReceivedPvpRewards;

            if (pvpRewards.Count > 0)
            {
                UIManager.OpenScreen(ScreenType.PvpDailyRewards, Utils.WrapToContext(), false);
            }

            var dailyPvpRewards = userInfo.PvpChallenge.LastReward;
            if (dailyPvpRewards != null)
            {
                var preShownScreens = new List<ScreenType>{ScreenType.NewLeague, ScreenType.PvpDailyRewards};
                UIManager.OpenScreenAfter(preShownScreens, ScreenType.PvpChallengeReward, Utils.WrapToContext(false), false);
            }

            _wasShownBefore = true;
        }

        /// <summary>
        /// Rebind resets the animator before each animation. Coroutines cannot start on an inactive
        /// GameObject, so while the bar is hidden the values are only stored.
        /// </summary>
        public void ShowProgress(Leagues league, int currentRating, int ratingDelta, int textRatingDelta)
        {
            GetComponent<Animator>().Rebind();
            _currentRating = currentRating;
            _ratingDelta = ratingDelta;
            _textRatingDelta = textRatingDelta;
            if (gameObject.activeInHierarchy)
            {
                UpdateValues(league.RatingMin, league.RatingMax);
            }
        }

        private void UpdateValues(int leagueRatingMin, int leagueRatingMax)
        {
            // Both the counters and the bar use the multiplier read from _durationScale at the
            // absolute change.
            var scale = _durationScale.Evaluate(Mathf.Abs(_ratingDelta));
            var isNegative = _ratingDelta < 0;
            ShowRatingTextCalculation(leagueRatingMax, scale, isNegative);
            ShowProgressBarMovement(isNegative, leagueRatingMin, leagueRatingMax, scale);
            GetComponent<Animator>().SetBool("RatingDown", isNegative);
        }

        private void ShowProgressBarMovement(bool isNegative, int leagueRatingMin, int leagueRatingMax, float timeScale)
        {
            // Fractions of the league range. For range 1000..2000, rating 1500 and delta +100,
            // value is 0.5 and delta is 0.1.
            float ratingRange = leagueRatingMax - leagueRatingMin;
            var value = (_currentRating - leagueRatingMin) / ratingRange;
            var delta = Mathf.Abs(_ratingDelta / ratingRange);
            // On a loss, the main bar shrinks from value+delta to value while the negative segment
            // grows to delta. On a gain, the main bar stays at value-delta (0.4 above) and the
            // positive segment grows to delta.
            if (isNegative)
            {
                StartCoroutine(SetProgress(value, delta, 0, timeScale));
            }
            else
            {
                StartCoroutine(SetProgress(value - delta, 0, delta, timeScale));
            }
        }

        private void ShowRatingTextCalculation(int leagueRatingMax, float timeScale, bool isNegative)
        {
            // The escaped braces leave a literal {0} placeholder, e.g. {0}/2000.
            var currentRatingMvpText = $"{{0}}/{leagueRatingMax}";
            // The main label counts from the rating before the change up to the current rating;
            // the delta label counts up from 0 and carries the sign of the change.
            var startRating = _currentRating - _textRatingDelta;
            StartCoroutine(ShowRatingCalculation(_ratingValueLabel, currentRatingMvpText, startRating, _currentRating, timeScale));
            
            var ratingDeltaText = (isNegative ? Utils.MINUS_CHAR : "+") + "{0}";
            StartCoroutine(ShowRatingCalculation(_ratingDeltaLabel, ratingDeltaText, 0, Mathf.Abs(_textRatingDelta), timeScale));
        }

        /// <summary>
        /// Lerp clamps its factor, so the last frame cannot overshoot end. The final assignment
        /// also covers a zero duration, where the loop never runs.
        /// </summary>
        private IEnumerator ShowRatingCalculation(Text text, string template, float start, int end, float timeScale)
        {
            var timer = 0f;
            var duration = _textSpeed.GetDuration() * timeScale;
            while (timer < duration)
            {
                timer += Time.GameTime.DeltaTime;
                var currentValue = Mathf.RoundToInt(Mathf.Lerp(start, end, timer / duration));
                text.text = Utils.F(template, currentValue.ToString());
                yield return null;   
            }
            text.text = Utils.F(template, end.ToString());
        }

        /// <summary>
        /// Percents are fractions of the background width. The curve is evaluated at the elapsed
        /// time, and all three widths are set to their end values after the loop.
        /// </summary>
        private IEnumerator SetProgress(float valuePercent, float negativePercent, float positivePercent, float timeScale)
        {
            var backgroundWidth = _background.rect.width;
            var startWidthProgressBar = (valuePercent + negativePercent) * backgroundWidth;
            var endWidthProgressBar = valuePercent * backgroundWidth;
            
            var timer = 0f;
            var showingCurve = negativePercent > 0 ? _negativeShowingSpeed : _showingSpeed;
            var duration = showingCurve.GetDuration() * timeScale;
            while (timer < duration)
            {
                var lerpValue = showingCurve.Evaluate(timer);
                UpdateWidthProgressBar(_progressValue, startWidthProgressBar, endWidthProgressBar, lerpValue);
                UpdateWidthProgressBar(_negativeDiff, 0, negativePercent * backgroundWidth, lerpValue);
                UpdateWidthProgressBar(_positiveDiff, 0, positivePercent * backgroundWidth, lerpValue);
                timer += Time.GameTime.DeltaTime;
                yield return null;
            }
            
            UpdateWidthProgressBar(_progressValue, startWidthProgressBar, endWidthProgressBar, 1);
            UpdateWidthProgressBar(_negativeDiff, 0, negativePercent * backgroundWidth, 1);
            UpdateWidthProgressBar(_positiveDiff, 0, positivePercent * backgroundWidth, 1);
            // AnimateStop fires only after a gain.
            if (positivePercent > 0)
                GetComponent<Animator>().SetTrigger("AnimateStop");
        }

        private void UpdateWidthProgressBar(RectTransform progressBar, float startValue, float endValue, float lerpValue)
        {
            var value = Mathf.Lerp(startValue, endValue, lerpValue);
            progressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
        }
    }
}
