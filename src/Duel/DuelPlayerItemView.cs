/*
 * Fills one player's card on the duel result screen with name, flag, premium badge, frags, gem
 * payout, avatar and remaining health. InitializeBonuses is a separate call that fills the two
 * bonus rows and sets the animator value choosing which of them appear. Amounts come from the bet
 * entry and the duel schedule in storage.
 */
using UI.Screens.FightLoadingPvp;
using Assets.Scripts.ServerData;
using Network;
using ServerData;
using UI.Screens.CoopVictory;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

namespace Duel
{
    public class DuelPlayerItemView : MonoBehaviour
    {
        private const string KILLS_BONUS_DESCRIPTION_KEY = "FinishDuelScreen_KillBonusHint";

#pragma warning disable 649
        [SerializeField] private Image _flag;
        [SerializeField] private GameObject _premium;

        [SerializeField] private Text _playerName;
        [SerializeField] private Text _fragsCount;
        [SerializeField] private Text _resultGems;
        [SerializeField] private Image _resultGemsIcon;
        [SerializeField] private Text _remainHealth;

        [SerializeField] private AvatarIcon _avatar;
        
        [SerializeField] private DuelPlayerBonusLine _fragBonus;
        [SerializeField] private DuelPlayerBonusLine _taskBonus;
#pragma warning restore 649
        
        public void Initialize(AcceptData.Player player, DuelSchedule.BetsStruct bet, bool isWin, uint frags, float remainHealth)
        {
            var storage = Storage.GetStorage();
            _playerName.text = player.Username;
            _flag.sprite = FlagUtils.GetFlagSprite(player.Country, Groups.Blue);
            _premium.SetActive(player.HasPremium);

            _fragsCount.text = frags.ToString();

            var moneyStruct = bet.Bet.Data;
            // A winner sees the stake times BetMultiplier, floored, so a stake of 75 at 1.5 shows
            // 112. A loser sees the plain stake.
            _resultGems.text = isWin ? Mathf.FloorToInt(moneyStruct.Money * storage.DuelSchedule.BetMultiplier).ToString() : moneyStruct.Money.ToString();
            _resultGemsIcon.sprite = moneyStruct.MoneyType.LoadSmallIconSprite();

            _avatar.Initialize(player.AvatarId);
            // remainHealth is a 0..1 fraction here. It drives the avatar's Blend parameter and is
            // shown as a truncated percentage, so 0.456 shows 45%.
            _avatar.GetComponent<Animator>().SetFloat("Blend", remainHealth);
            _remainHealth.text = (int)(remainHealth * 100) + "%";
        }

        public void InitializeBonuses(Animator animator, DuelSchedule.BetsStruct bet, uint frags, ClientDuelTask duelTask)
        {
            InitializeBonusAnimator(animator, frags, duelTask);
            var storage = Storage.GetStorage();
            // The frag bonus amount is frags times FragsMultiplier, cast to int, which drops any
            // fraction.
            _fragBonus.Initialize(GeneratorUtils.GetPhrase(storage, KILLS_BONUS_DESCRIPTION_KEY).F(frags), (int)(frags * bet.FragsMultiplier));
            // The task bonus amount is filled whether or not the task was completed; the Bonuses
            // animator value decides what is shown.
            _taskBonus.Initialize(duelTask.Title.CurrentValue, Mathf.FloorToInt(bet.FragsMultiplier * storage.DuelSchedule.TaskBonusMult));
        }

        private static void InitializeBonusAnimator(Animator animator, uint frags, ClientDuelTask duelTask)
        {
            // Bonuses works like a two-bit set: 1 for the frag bonus, 2 for a completed task, 3
            // for both and 0 for neither. Any non-zero frag count earns the frag bit.
            var hasFragBonus = frags != 0;
            var hasTaskBonus = duelTask.IsCompleted.CurrentValue;

            if (hasFragBonus && hasTaskBonus)
            {
                animator.SetInteger("Bonuses", 3);
            }
            else if (hasFragBonus)
            {
                animator.SetInteger("Bonuses", 1);
            }
            else if (hasTaskBonus)
            {
                animator.SetInteger("Bonuses", 2);
            }
            else
            {
                animator.SetInteger("Bonuses", 0);
            }
        }
    }
}
