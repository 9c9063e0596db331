/*
 * Fills one row of the all-leagues list with the title, visible rating range, icon, the
 * is-this-my-league flag and the reward the row advertises. Leagues up to the highest one reached
 * by the user's best rating show no reward. Higher leagues show an item or money bonus, or failing
 * that a PvP and terror percentage. The chosen RewardType sets an animator state, and for items
 * and money it also picks the info popup that ShowInfoPopup opens with the context stored during
 * Init.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.LeagueScreen
{
    public class LeagueStorageRow : MonoBehaviour
    {
        public enum RewardType
        {
            None,
            BonusTerrorAndPvp,
            Item,
            Money,
            Helicopter
        }

        [SerializeField]
        private LeagueIcon _icon;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _leftRatingValue;
        [SerializeField]
        private Text _rightRatingValue;
        [SerializeField]
        private Text _rewardBonusFirstRow;
        [SerializeField]
        private Text _rewardBonusSecondRow;

        [SerializeField]
        private Image _itemImage;
        [SerializeField]
        private Text _itemCount;

        private Animator _animator;
        private RewardType _rewardType;

        private object _infoContext;
        /// <summary>
        /// Only item and money rewards have an info popup; for other types ShowInfoPopup does
        /// nothing.
        /// </summary>
        private readonly Dictionary<RewardType, ScreenType> _infoScreens = new Dictionary<RewardType, ScreenType>
            {
                { RewardType.Item, ScreenType.ItemInfoPopup },
                { RewardType.Money, ScreenType.ResourceInfoPopup },
            };

        /// <summary>
        /// RewardState values for the animator; item and money share state 4 and differ only in
        /// sprite and count text.
        /// </summary>
        private readonly Dictionary<RewardType, int> _animatorValue = new Dictionary<RewardType, int>
            {
                { RewardType.None, 0 },
                { RewardType.BonusTerrorAndPvp, 1 },
                { RewardType.Helicopter, 2 },
                { RewardType.Item, 4 },
                { RewardType.Money, 4 },
            };

        public void Init(Leagues league, int userLeague)
        {
            // maxLeagueUserHave is the league with the highest RatingMin not above the user's
            // RATING_MAX, and Last throws if no league qualifies. Example: with minimums 0, 1000
            // and 2000 and a best rating of 1500, the 1000 league is chosen.
            var maxUserRating = UserInfo.GetUserInfo().GetSkill("RATING_MAX").CurrentValue;
            var maxLeagueUserHave = Storage.GetStorage().Leagues.Values.ToList()
                .OrderBy(leagues => leagues.RatingMin)
                .Where(leagues => leagues.RatingMin <= maxUserRating).ToList().Last();

            _animator = _animator ?? (_animator = GetComponent<Animator>());

            _title.text = league.Title;
            _leftRatingValue.text = league.VisibleRatingMin.ToString();
            _rightRatingValue.text = league.VisibleRatingMax.ToString();
            _animator.SetBool("isMe", userLeague == league.League);
            // Update(0) evaluates the animator at once, so the isMe change takes effect now
            // instead of on the next animator update.
            _animator.Update(0);

            _icon.SetLeague(league);
            _rewardType = RewardType.None;

            // Leagues the user has already reached advertise nothing.
            if (league.League <= maxLeagueUserHave.League)
            {
                _rewardType = RewardType.None;
            }
            else if (league.Bonus.Count > 0)
            {
                ShowBonus(league);
            }
            else if (league.PvpMultiplier > 1)
            {
                _rewardType = RewardType.BonusTerrorAndPvp;
                var storage = Storage.GetStorage();
                // The multiplier is shown as a percentage in both the PvP line and the terror
                // line; for example, 2 becomes 200.
                var percent = league.PvpMultiplier * 100;
                _rewardBonusFirstRow.text = Utils.F(GeneratorUtils.GetPhrase(storage, "LeagueStorageBonusPvp"), percent);
                _rewardBonusSecondRow.text = Utils.F(GeneratorUtils.GetPhrase(storage, "LeagueStorageBonusTerror"), percent);
            }

            _animator.SetInteger("RewardState", _animatorValue[_rewardType]);
        }

        /// <summary>
        /// Prefers an item bonus over money. With neither, _rewardType stays None and the row shows
        /// no reward.
        /// </summary>
        private void ShowBonus(Leagues league)
        {
            var bonusItem = league.GetBonusItem();
            if (bonusItem != null)
            {
                _rewardType = RewardType.Item;
                _infoContext = Utils.WrapToContext(bonusItem.Id);
                _itemImage.sprite = bonusItem.Id.LoadSprite();
                _itemCount.text = "x" + bonusItem.Count;
            }
            else
            {
                var bonusMoney = league.GetBonusMoney();
                if (bonusMoney != null)
                {
                    _rewardType = RewardType.Money;
                    _infoContext = Utils.WrapToContext(bonusMoney.Data.MoneyType, bonusMoney.Data.Money);
                    _itemImage.sprite = bonusMoney.Data.MoneyType.LoadBigIconSprite();
                    _itemCount.text = "x" + bonusMoney.Data.Money;
                }
            }
        }

        /// <summary>
        /// Bound from the row's UI; opens the popup with the item id or money type and amount that
        /// ShowBonus stored.
        /// </summary>
        [UsedImplicitly]
        public void ShowInfoPopup()
        {
            if (_infoScreens.ContainsKey(_rewardType))
            {
                UIManager.OpenScreen(_infoScreens[_rewardType], _infoContext, false);
            }
        }
    }
}
