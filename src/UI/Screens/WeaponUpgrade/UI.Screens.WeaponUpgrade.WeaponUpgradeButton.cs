/*
 * Drives a single upgrade button for a weapon's WEAPON_DAMAGE skill. Init reads the current level
 * and the price in each currency, fills the price list, and wires a money observer that sets the
 * button's animator state. A click re-reads the prices, checks money and max level, and sends an
 * ItemSkillUpgradeCommand through the main command stream. On success the button plays its upgrade
 * trigger, broadcasts UpgradeStatRow.UpdateStat and calls Init again, so the level, prices and
 * state reflect the new level. The same success and error handlers are also handed to the embedded
 * multi-upgrade button.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;

namespace UI.Screens.WeaponUpgrade
{
    [Obsolete]
    public class WeaponUpgradeButton : MonoBehaviour
    {
        /// <summary>
        /// Name of the animator integer parameter that receives a State value.
        /// </summary>
        public const string ANIMATOR_STATE_INT = "ResState";
        [SerializeField] private ContainerManager _priceContainer;
        [SerializeField] private MultiUpgradeButton _multiUpgradeButton;
        private WeaponInfo _currentWeapon;
        private UserMoneyObserver _moneyObserver;

        public void Init(WeaponInfo weaponInfo)
        {
            _currentWeapon = weaponInfo;
            Item.SkillsSkill skill = _currentWeapon.Item.GetSkill("WEAPON_DAMAGE");
            int skillLevel = _currentWeapon.GetSkillLevel("WEAPON_DAMAGE");
            // Once the level equals LevelMax there is nothing left to buy, so prices stay empty
            // and the animator shows MaxUpgrade whatever the money.
            bool isMaxLevel = skillLevel == skill.LevelMax;

            _multiUpgradeButton.Init(_currentWeapon, skill, OnUpgradeSuccess, OnUpgradeError);
            _priceContainer.Clear();

            List<UserInfo.MoneyCount> prices = new List<UserInfo.MoneyCount>();
            if (!isMaxLevel)
            {
                prices = UserInfo.MoneyCount.CreateFromServerMoneyCounts<Item.SkillsSkill.PricePrice>(
                    skill.Price,
                    price => price.MoneyType.Code.ToString(),
                    price => price.GetPriceForLevel(skillLevel));

                // Currency codes come from MoneyType.Code, so int.Parse turns the string back into
                // the numeric code each ResourceItem expects; entries are shown in MoneyType.Ord
                // order.
                _priceContainer.FillWithItems<UserInfo.MoneyCount, ResourceItem>(
                    prices.OrderBy(count => count.MoneyType.Ord),
                    (money, item) => item.Initialize(int.Parse(money.Code), money.Count.CurrentValue, true));
            }

            // The observer from a previous Init is disposed before being replaced, so a re-Init
            // after a successful upgrade leaves only one callback driving the animator; Update()
            // is then called right away to set the initial state.
            Utils.DisposeAndSetNull(ref _moneyObserver);
            _moneyObserver = new UserMoneyObserver(prices, hasEnoughMoney => UpdateAnimatorState(hasEnoughMoney, isMaxLevel));
            _moneyObserver.Update();
        }

        private void OnDisable()
        {
            // Money changes are not tracked while hidden; the next Init creates a new observer.
            Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        /// <summary>
        /// Нажатие на кнопку прокачки.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void OnUpgradeClick()
        {
            // Level and prices are recomputed at click time rather than reused from Init, so the
            // check uses the current level.
            Item.SkillsSkill skill = _currentWeapon.Item.GetSkill("WEAPON_DAMAGE");
            int skillLevel = _currentWeapon.GetSkillLevel("WEAPON_DAMAGE");

            List<UserInfo.MoneyCount> prices = UserInfo.MoneyCount.CreateFromServerMoneyCounts<Item.SkillsSkill.PricePrice>(
                skill.Price,
                price => price.MoneyType.Code.ToString(),
                price => price.GetPriceForLevel(skillLevel));

            bool isMaxLevel = skillLevel == skill.LevelMax;
            // The command is sent only when the user can pay and the skill is below LevelMax;
            // otherwise the click does nothing.
            if (UserInfo.GetUserInfo().CheckEnoughMoney(prices) && !isMaxLevel)
            {
                ItemSkillUpgradeCommand command = new ItemSkillUpgradeCommand(_currentWeapon, "WEAPON_DAMAGE");
                command.OnSuccess = OnUpgradeSuccess;
                command.OnError = OnUpgradeError;
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }

        private void OnUpgradeSuccess(Dictionary<string, object> data)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Upgrade");
            }

            // The upgrade screen and the upgrade indicators in this namespace listen to this
            // signal and react to the stat change.
            CommandsStreams.Main.OnNext("UpgradeStatRow.UpdateStat");
            Init(_currentWeapon);
        }

        private void OnUpgradeError(string errorMessage)
        {
            // Running out of money is an expected outcome and is not logged; every other error
            // message is.
            if (errorMessage != "ERROR_ITEM_UPGRADE_NOT_ENOUGH_MONEY")
            {
                Debug.LogError(errorMessage);
            }
        }

        private void UpdateAnimatorState(bool hasEnoughMoney, bool isMaxLevel)
        {
            Animator animator = GetComponent<Animator>();
            if (animator == null)
            {
                return;
            }

            // Max level takes precedence over money: with isMaxLevel true the state is MaxUpgrade
            // even if the user could afford the price.
            if (isMaxLevel)
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int)State.MaxUpgrade);
            }
            else if (!hasEnoughMoney)
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int)State.NotAvailable);
            }
            else
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int)State.Available);
            }
        }

        /// <summary>
        /// Состояния для анимаций.
        /// </summary>
        public enum State
        {
            Available = 0,
            NotAvailable = 1,
            MaxUpgrade = 2,
        }
    }
}
