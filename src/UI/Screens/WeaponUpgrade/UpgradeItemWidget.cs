/*
 * Shows the price and upgrade control for one skill of an upgradable item and sends the skill
 * upgrade command to the server. Init reads the skill and its current level, fills the price
 * container with each resource's price at that level unless the skill is maxed, and builds a money
 * observer whose callback sets the animator state. A MultiUpgradeButton click on the main command
 * stream re-checks money. A successful upgrade plays the "Upgrade" trigger, broadcasts the
 * stat-update event and runs Init again so prices match the new level. OnDisable drops the
 * subscription and observer, so Init must be called again after the widget is re-enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Item;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.WeaponUpgrade
{
    public class UpgradeItemWidget : MonoBehaviour
    {
        /// <summary>
        /// Name of the animator integer parameter that receives a State value cast to int.
        /// </summary>
        public const string ANIMATOR_STATE_INT = "ResState";
        
        [SerializeField] private ContainerManager _priceContainer;
        [SerializeField] private MultiUpgradeButton _multiUpgradeButton;

        private UserMoneyObserver _moneyObserver;

        private IUpgradableItem _ugradableItem;
        private string _upgradableSkill;
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Written to the animator as ints in declaration order: Available is 0, NotAvailable 1,
        /// MaxUpgrade 2.
        /// </summary>
        public enum State
        {
            Available,
            NotAvailable,
            MaxUpgrade
        }

        public void Init(IUpgradableItem itemInfo, string upgradableSkill)
        {
            _upgradableSkill = upgradableSkill;
            _ugradableItem = itemInfo;

            var skill = _ugradableItem.Item.GetSkill(_upgradableSkill);
            var currentSkillLevel = _ugradableItem.GetSkillLevel(_upgradableSkill);

            // Max level is detected by equality with LevelMax.
            var isMaxLevel = currentSkillLevel == skill.LevelMax;
        
            _multiUpgradeButton.Init(_ugradableItem, skill, OnUpgradeSuccess, OnUpgradeError);
        
            _priceContainer.Clear();

            // Stays empty at max level, so the money observer is given no prices to check.
            var resourcesToShow = new List<UserInfo.MoneyCount>();        
            if (!isMaxLevel)
            {
                // Builds one entry per money type: the key is the money code as a string (parsed
                // back to int when filling items below) and the count is that type's price at the
                // current level.
                resourcesToShow = UserInfo.MoneyCount.CreateFromServerMoneyCounts(skill.Price, price => price.MoneyType.Code.ToString(), price => price.GetPriceForLevel(currentSkillLevel));
            
                // Prices are displayed sorted by the money type's Ord.
                _priceContainer.FillWithItems<UserInfo.MoneyCount, ResourceItem>(resourcesToShow.OrderBy(count => count.MoneyType.Ord), (money, item) =>
                {
                    item.Initialize(int.Parse(money.Code), money.Count.CurrentValue, true);
                });
            }
        
            // The old observer is disposed before it is replaced, so a repeated Init, such as the
            // one after a successful upgrade, does not leave an old callback writing to the
            // animator.
            _moneyObserver?.Dispose();
            _moneyObserver = new UserMoneyObserver(resourcesToShow, hasEnoughMoney => { UpdateAnimatorState(hasEnoughMoney, isMaxLevel); });
            // Checked once right away so the animator state is set at Init.
            _moneyObserver.Update();

            _subscriptions?.Dispose();
            _subscriptions = new CompositeDisposable();
            // The previous subscription is disposed above, so only one listener for this button
            // event exists per widget.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("MultiUpgradeButton.EventClick", () => { _moneyObserver.Update(); }));
        }

        private void OnDisable()
        {
            // After this the widget holds no subscriptions or observer until Init runs again.
            _subscriptions?.Dispose();
            _subscriptions = null;
            _moneyObserver?.Dispose();
            _moneyObserver = null;
        }

        [UsedImplicitly]
        public virtual void OnUpgradeClick()
        {
            // Price and max level are recomputed from the item at click time, not from the values
            // cached in Init.
            var skill = _ugradableItem.Item.GetSkill(_upgradableSkill);
            var currentSkillLevel = _ugradableItem.GetSkillLevel(_upgradableSkill);

            var resourcesToShow = UserInfo.MoneyCount.CreateFromServerMoneyCounts(skill.Price, price => price.MoneyType.Code.ToString(), price => price.GetPriceForLevel(currentSkillLevel));
            var isMaxLevel = currentSkillLevel == skill.LevelMax;
            
            // hasEnoughMoney
            if (UserInfo.GetUserInfo().CheckEnoughMoney(resourcesToShow) && !isMaxLevel)
            {
                var command = new ItemSkillUpgradeCommand(_ugradableItem, _upgradableSkill);
                command.OnSuccess = OnUpgradeSuccess;
                command.OnError = OnUpgradeError;
                
                // The command goes out through the main command stream; its result comes back
                // through OnSuccess and OnError.
                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) command);
            }
        }

        /// <summary>
        /// The stat-update broadcast lets listeners such as UpgradeSkillInfo refresh. Init then
        /// rebuilds prices and the observer for the new level.
        /// </summary>
        private void OnUpgradeSuccess(Dictionary<string, object> data)
        {
            OnUpgradeSuccess();
            CommandsStreams.Main.OnNext(UpgradeStatRow.EVENT_UPDATE_STAT);
            
            Init(_ugradableItem, _upgradableSkill);
        }

        /// <summary>
        /// Overridable hook. The base version only fires the "Upgrade" trigger, and only if an
        /// Animator is present.
        /// </summary>
        protected virtual void OnUpgradeSuccess()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Upgrade");
            }
        }

        private void OnUpgradeError(string errorMessage)
        {
            // The not-enough-money error is expected and ignored; any other message is logged as
            // an error.
            if (errorMessage != "ERROR_ITEM_UPGRADE_NOT_ENOUGH_MONEY")
                Debug.LogError(errorMessage);
        }

        /// <summary>
        /// The max check reads the item's current level rather than using the isMaxLevel argument.
        /// Precedence is max level first, then missing money, then Available.
        /// </summary>
        protected virtual void UpdateAnimatorState(bool hasEnoughMoney, bool isMaxLevel)
        {
            var animator = GetComponent<Animator>();
            if (animator == null)
                return;

            var skill = _ugradableItem.Item.GetSkill(_upgradableSkill);
            var currentSkillLevel = _ugradableItem.GetSkillLevel(_upgradableSkill);

            if (currentSkillLevel == skill.LevelMax)
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int) State.MaxUpgrade);
            }
            else if (!hasEnoughMoney)
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int) State.NotAvailable);
            }
            else
            {
                animator.SetInteger(ANIMATOR_STATE_INT, (int) State.Available);
            }
        }
    }
}
