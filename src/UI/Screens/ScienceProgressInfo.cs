/*
 * Screen showing the user's scientific level, experience progress and upcoming technologies. It
 * picks technologies that unlock above level 1 and up to the max scientific level and are still
 * announced or not visible. These are sorted by unlock level, then by descending tracking
 * priority. As many item slots as fit are filled and the rest are hidden, and animator flags
 * report whether any technology remains and whether experience is at the maximum.
 */
using System.Linq;
using Common.AnimationUtils;
using GamePlay.BattleHUD;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.ScienceProgressInfo)]
    public class ScienceProgressInfo : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private System.Collections.Generic.List<ScienceProgressInfoItem> _items;

        [SerializeField]
        private RectTransform _slidingArea;

        [SerializeField]
        private RectTransform _background;

        [SerializeField]
        private Text _level;

        [SerializeField]
        private Text _progress;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AnimatorWrapper _ratingAnimator;

        public void InitWithContext(object context)
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();

            int maxLevel = storage.UserSettings.MaxScientificLevel;

            var tech =
                storage.Technologys.Values
                    .Where(t => t.UnlockLevel > 1 && t.UnlockLevel <= maxLevel)
                    .Where(t => t.LearningState.CurrentValue == Technology.LearningStateE.Announced ||
                                t.LearningState.CurrentValue == Technology.LearningStateE.NotVisible)
                    .OrderBy(t => t.UnlockLevel).ThenByDescending(t => t.TrackingPriority).ToList();
            // Only the first min(tech, slots) entries are shown; 5 technologies and 3 slots show
            // the three earliest.
            for (var i = 0; i < Mathf.Min(tech.Count, _items.Count); i++)
            {
                _items[i].Init(tech[i]);
            }
            // Starts where the fill loop stopped; with 2 technologies and 4 slots, slots 2 and 3
            // are hidden.
            for (var i = Mathf.Min(tech.Count, _items.Count); i < _items.Count; i++)
            {
                _items[i].SetActive(false);
            }
            var userLevel = userInfo.ScientificLevel.CurrentValue;
            var userExp = userInfo.ScientificExp.CurrentValue;
            var isMax = userExp >= ExperienceHelper.GetMaxScienceExperience();
            if (isMax)
                _ratingAnimator.SetTrigger("isMax");

            _animator.SetBool("HaveTech", tech.Any());
            _animator.SetTrigger("Loaded");

            _level.text = userLevel.ToString();

            // At max the bar spans the whole background; otherwise its width is the factor times
            // the background width, so 0.25 of 400 gives 100.
            var slidingWidth = isMax ? 1 : userInfo.ScientificExperienceFactor();
            _slidingArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, slidingWidth * _background.rect.width);

            if (isMax)
                return;

            var experienceRange = userInfo.ScientificExperienceRange();
            // The denominator is range start plus length, the experience total at the end of the
            // current range; at max this text is left unchanged.
            _progress.text = Assets.Scripts.Common.Utils.F("{0}/{1}", userExp, experienceRange.length + experienceRange.start);
        }
    }
}
