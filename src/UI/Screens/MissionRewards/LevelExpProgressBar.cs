/*
 * Animates an experience bar across a list of level thresholds, one range per step. The public
 * ShowProgress clamps the target, replaces the shared context and runs the first step. Each step
 * runs the bar and two counters as parallel coroutines. When the bar coroutine ends, a middle step
 * calls OnLevelReached and waits for the caller to call Continue. The last step instead stops the
 * reward-counting sound, calls OnDone and saves science.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using static BaseScene.SoundManager;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Time = ServerSide.Time;

namespace UI.Screens.MissionRewards
{
    public class LevelExpProgressBar : MonoBehaviour
    {
        [SerializeField] private Text _ratingValueLabel;
        [SerializeField] private Text _ratingDeltaLabel;
        [SerializeField] private RectTransform _background;

        [SerializeField] private RectTransform _progressValue;
        [SerializeField] private RectTransform _positiveDiff;

        /// <summary>
        /// _showingSpeed shapes how the new-exp segment grows, _textSpeed sets how long the
        /// counters run, and _durationScale turns a step's exp gain into a multiplier on both
        /// durations.
        /// </summary>
        [SerializeField] private AnimationCurve _showingSpeed;
        [SerializeField] private AnimationCurve _textSpeed;
        [SerializeField] private AnimationCurve _durationScale;

        private LevelExpProgressBarContext _context;
        /// <summary>
        /// Set when the requested exp lands exactly on a threshold; the final step then stops one
        /// below the bumped target.
        /// </summary>
        private bool _isTargetOnEndOfRange;

        /// <summary>
        /// Becomes true once the current step's target equals the clamped final target, which turns
        /// Continue into a no-op.
        /// </summary>
        private bool IsDone { get { return _context.CurrentTarget == _context.FinalTarget; } }

        private void ShowProgress(int start, int end, int minRange, int maxRange)
        {
            var length = end - start;
            var timeScale = _durationScale.Evaluate(Mathf.Abs(length));
            ShowRatingTextCalculation(start, end, maxRange, timeScale);
            ShowProgressBarMovement(start, end, minRange, maxRange, timeScale);
        }

        private void ShowProgressBarMovement(int start, int end, int minRange, int maxRange, float timeScale)
        {
            // Positions become fractions of the current range: a step 250→300 in range [250,500]
            // gives start 0 and end 50/250 = 0.2.
            var fullRange = (float)maxRange - minRange;

            var progressBarStart = start - minRange;
            var progressBarEnd = end - minRange;

            var startPercent = progressBarStart / fullRange;
            var endPercent = progressBarEnd / fullRange;

            StartCoroutine(SetProgress(startPercent, endPercent, timeScale));
        }

        private void ShowRatingTextCalculation(int start, int end, int max, float timeScale)
        {
            // The value label counts over the range's upper threshold, for example "250/500" to
            // "300/500". The delta label continues from the sum of the earlier steps.
            var template = "{0}/" + max;
            StartCoroutine(ShowRatingCalculation(_ratingValueLabel, template, start, end, timeScale));

            var deltaTemplate = "+{0}";
            var dt = end - start;
            StartCoroutine(ShowRatingCalculation(_ratingDeltaLabel, deltaTemplate, _context.CurrentDelta, _context.CurrentDelta + dt, timeScale));
        }

        private IEnumerator ShowRatingCalculation(Text text, string template, float start, int end, float timeScale)
        {
            float timer = 0;
            var duration = _textSpeed.GetDuration() * timeScale;
            while (timer < duration)
            {
                timer += Time.GameTime.DeltaTime;

                var currentValue = Mathf.RoundToInt(Mathf.Lerp(start, end, timer / duration));
                text.text = template.F(currentValue.ToString());

                yield return null;
            }

            // Writes the exact end value, which also covers a zero duration where the loop never
            // runs.
            text.text = template.F(end.ToString());
        }

        private IEnumerator SetProgress(float startPercent, float endPercent, float timeScale)
        {
            // _progressValue is set once to the width earned before the step, while _positiveDiff
            // grows from zero to the width of this step's gain.
            var backgroundWidth = _background.rect.width;
            var startWidthProgressBar = startPercent * backgroundWidth;
            var diffWidth = (endPercent - startPercent) * backgroundWidth;

            float timer = 0;

            var showingCurve = _showingSpeed;
            var duration = showingCurve.GetDuration() * timeScale;

            UpdateWidthProgressBar(_progressValue, startWidthProgressBar, startWidthProgressBar, 1);

            while (timer < duration)
            {
                var progress = showingCurve.Evaluate(timer);
                UpdateWidthProgressBar(_positiveDiff, 0, diffWidth, progress);

                timer += Time.GameTime.DeltaTime;

                yield return null;
            }

            UpdateWidthProgressBar(_positiveDiff, 0, diffWidth, 1f);

            if (endPercent > 0)
            {
                GetComponent<Animator>().SetTrigger("AnimateStop");
            }

            // On the last step the counting sound is switched off and OnDone runs; otherwise
            // OnLevelReached runs and the bar waits for Continue.
            if (_context.IsLastStep)
            {
                CommandsStreams.Main.OnNext<SoundingProcessE, bool>("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, false);

                _context.OnDone.SafeInvoke();

                UserInfo.GetUserInfo().SaveScienceBeforeFight();
            }
            else
            {
                _context.OnLevelReached.SafeInvoke();
            }
        }

        private void UpdateWidthProgressBar(RectTransform progressBar, float startValue, float endValue, float time)
        {
            var newWidthAsValue = Mathf.Lerp(startValue, endValue, time);
            progressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidthAsValue);
        }

        public void ShowProgress(List<int> expRanges, int prevExp, int currentExp, System.Action onLevelReached, System.Action onDone = null)
        {
            CommandsStreams.Main.OnNext<SoundingProcessE, bool>("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, true);

            StopAllCoroutines();
            // Cancels counters and bar movement left from an earlier call and resets the Animator
            // to its start state.
            GetComponent<Animator>().Rebind();

            // A target exactly on a threshold is bumped by one so the range starting there gets
            // its own step, and the last step takes the one back. With ranges [100,250,500], prev
            // 100 and current 250, the steps are 100→250, then 250→250 in [250,500].
            if (expRanges.Contains(currentExp))
            {
                currentExp++;
                _isTargetOnEndOfRange = true;
            }

            // Exp past the last threshold is clamped to it in FinalTarget.
            var maxRange = expRanges.Last();

            _context = new LevelExpProgressBarContext
            {
                CurrentDelta = 0,
                LevelExpRanges = expRanges,
                OnLevelReached = onLevelReached,
                FinalTarget =  Mathf.Min(currentExp, maxRange),
                OnDone = onDone
            };

            ShowNextStep(prevExp);
        }

        private void ShowNextStep(int prevExp)
        {
            // Adds the previous step's gain to the running delta; on the first call both targets
            // are still zero, so it adds nothing.
            _context.CurrentDelta += _context.CurrentTarget - _context.PrevTarget;
            // FirstOrDefault and LastOrDefault yield 0 when no threshold qualifies, so exp below
            // the first threshold uses a range starting at 0.
            var max = _context.LevelExpRanges.FirstOrDefault(range => range > prevExp);
            var min = _context.LevelExpRanges.LastOrDefault(range => range <= prevExp);

            _context.PrevTarget = prevExp;
            // With ranges [100,250,500], prev 80 and final 300, the steps are 80→100 in [0,100],
            // 100→250 in [100,250], and last 250→300 in [250,500], with the delta label ending at
            // +220.
            _context.CurrentTarget = Mathf.Min(max, _context.FinalTarget);
            _context.IsLastStep = _context.CurrentTarget == _context.FinalTarget;

            if (_context.IsLastStep && _isTargetOnEndOfRange)
            {
                _context.CurrentTarget--;
            }

            // Coroutines can't start on an inactive object, so in that case the step is only
            // logged and its callbacks never fire.
            if (enabled && gameObject.activeInHierarchy)
            {
                ShowProgress(prevExp, _context.CurrentTarget, min, max);
            }
            else
            {
                Debug.LogError("Cant show science progress, object is inactive.");
            }
        }

        public void Continue()
        {
            if (IsDone)
            {
                return;
            }

            ShowNextStep(_context.CurrentTarget);
        }

        public void ShowMaxLevel(bool force)
        {
            // With force, the full-bar end state is set at once and the sound is stopped, with no
            // callbacks. Otherwise the bar animates to full as a last step, which needs _context
            // from an earlier ShowProgress call.
            GetComponent<Animator>().SetTrigger("isMax");

            if (force)
            {
                var backgroundWidth = _background.rect.width;
                _ratingDeltaLabel.text = "+0";
                _progressValue.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                _positiveDiff.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, backgroundWidth);
                CommandsStreams.Main.OnNext<SoundingProcessE, bool>("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, false);
            }
            else
            {
                _context.IsLastStep = true;
                // Equal targets make IsDone true, so a later Continue does nothing.
                _context.PrevTarget = _context.CurrentTarget = _context.FinalTarget;
                StartCoroutine(SetProgress(0, 1f, 1f));
            }
        }
    }

    /// <summary>
    /// Holds the mutable state shared by the steps of one ShowProgress sequence: the thresholds,
    /// the current step's start and end, the clamped final target, the delta shown before the
    /// current step, and both callbacks.
    /// </summary>
    public class LevelExpProgressBarContext
    {
        public List<int> LevelExpRanges;
        public int PrevTarget;
        public int FinalTarget;
        public int CurrentTarget;
        public int CurrentDelta;
        public bool IsLastStep;
        public System.Action OnLevelReached;
        public System.Action OnDone;
    }
}
