/*
 * Prepares a citadel attack: the player picks a difficulty and sees the wave number, the wave that
 * unlocks the next slot, and the money reward. Each difficulty change goes through SetDifficulty.
 * SetDifficulty stores the level, writes it as DifficultyIndex on the game data and rebuilds the
 * visuals. InitVisual resets the level to Ordinary unless the right button was pressed before; in
 * that case the earlier choice is kept once.
 */
using System.Linq;
using Assets.Scripts.Common;
using Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.FightPrepare.Coop.Shop;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Citadel
{
    [UiScreen(Type = ScreenType.CitadelAttackPrepare)]
    public class CitadelAttackPrepareScreen : TransitionScreen
    {
        [SerializeField] private Text _waveHeader;
        [SerializeField] private Text _waveDescription;
        [SerializeField] private Text _reward;
        [SerializeField] private GameObject _waveDescriptionLine;

        private CitadelDifficulty _citadelDifficultyLevel;
        /// <summary>
        /// Set by OnRightButtonClick and consumed by the next InitVisual, which then keeps the
        /// chosen difficulty.
        /// </summary>
        private bool _returnedFromSiege;

        private System.IDisposable _scheduledAction;

        /// <summary>
        /// While enabled, the screen holds a scheduled action from
        /// CitadelAttack.ScheduleScreensClose for itself with an empty callback; OnDisable disposes
        /// it.
        /// </summary>
        private void OnEnable()
        {
            _scheduledAction = CitadelAttack.ScheduleScreensClose(() => { }, false, new[] { ScreenType.CitadelAttackPrepare });
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _scheduledAction.DisposeAndSetNull();
        }

        protected override void InitVisual(object context)
        {
            if (!_returnedFromSiege)
            {
                _citadelDifficultyLevel = CitadelDifficulty.Ordinary;
            }

            _returnedFromSiege = false;

            SetDifficulty(_citadelDifficultyLevel);
            PopupCitadelNewSlotScreenShower.UpdateOpenSLotsCountInfo();
        }

        private void UpdateVisual()
        {
            var userInfo = UserInfo.GetUserInfo();
            // withDeathmode follows the available difficulty, not the selected one.
            _animator.SetBool("withDeathmode", userInfo.GetAvailableCitadelDifficulty() == CitadelDifficulty.Deadly);
            _animator.SetEnum("DifficultState", _citadelDifficultyLevel);

            // Fight indices are zero-based, so one is added for display.
            _waveHeader.GetComponent<SetPhrase>().UpdatePhrase(_game.GetCurrentFightIndex(UserInfo.GetUserInfo()) + 1);
            var indexToSlotUnlock = CitadelStore.GetNextCitadelFightIndexToUnlockSlot();

            // A negative unlock index hides the description line.
            if (indexToSlotUnlock >= 0)
            {
                _waveDescriptionLine.SetActive(true);
                _waveDescription.GetComponent<SetPhrase>().UpdatePhrase(indexToSlotUnlock  + 1);
            }
            else
            {
                _waveDescriptionLine.SetActive(false);
            }

            var bonus = GetBonusForDifficulty(userInfo, _citadelDifficultyLevel);
            var itemMoney = bonus.Items.FirstOrDefault(item => item.Type == ServerSide.Responces.BonusLogItem.TypeE.Money);
            
            var extraReward = userInfo.GetTotalSkillValue("CITADEL_ATTACK_REWARD_BONUS");
            // The reward is the money item's value raised by the skill percentage and rounded: 200
            // with a skill value of 15 gives 200 × 1.15 = 230. Without a money item the label
            // shows 0.
            var reward = Mathf.RoundToInt(((itemMoney as ServerSide.Responces.BonusMoneyInfo)?.Value ?? 0) * (1 + extraReward / 100f));
            _reward.text = itemMoney == null ? "0" : reward.ToString();
        }

        /// <summary>
        /// Left empty, so the left button does nothing on this screen.
        /// </summary>
        public override void OnLeftButtonClick()
        {
        }

        [UsedImplicitly]
        public void OnOrdinaryDifficultyClick()
        {
            SetDifficulty(CitadelDifficulty.Ordinary);
        }

        [UsedImplicitly]
        public void OnHeroicDifficultyClick()
        {
            SetDifficulty(CitadelDifficulty.Heroic);
        }

        [UsedImplicitly]
        public void OnDeadlyDifficultyClick()
        {
            SetDifficulty(CitadelDifficulty.Deadly);
        }

        [UsedImplicitly]
        public void OnInfoClick()
        {
            // Opens the information popup for the money entry GetMoney returns, with its current
            // count.
            var money = UserInfo.GetUserInfo().GetMoney(20);
            UIManager.OpenInformationPopup(money.MoneyType, money.Count.CurrentValue);
        }

        public override void OnRightButtonClick()
        {
            _returnedFromSiege = true;
            base.OnRightButtonClick();
        }

        private ServerSide.Responces.BonusLogInfo GetBonusForDifficulty(UserInfo userInfo,
            CitadelDifficulty citadelDifficultyLevel)
        {
            switch (citadelDifficultyLevel)
            {
                case CitadelDifficulty.Ordinary:
                    return userInfo.OrdinalBonus;
                case CitadelDifficulty.Heroic:
                    return userInfo.HeroicBonus;
                case CitadelDifficulty.Deadly:
                    return userInfo.DeadlyBonus;
            }
            // Any other level falls back to the ordinary bonus.
            return userInfo.OrdinalBonus;
        }

        private void SetDifficulty(CitadelDifficulty citadelDifficultyLevel)
        {
            // The field is set first because UpdateVisual reads it for the animator state and the
            // bonus lookup.
            _citadelDifficultyLevel = citadelDifficultyLevel;
            // _game must be a CitadelAttacks here, or the cast throws.
            var data = (CitadelAttacks) _game;

            data.DifficultyIndex = (int) citadelDifficultyLevel;

            UpdateVisual();
        }
    }
}
