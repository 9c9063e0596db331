/*
 * Shows a multi-level skill upgrade offer and sends the upgrade command when the button is
 * clicked. Init captures the price and step for the skill's current level. A click re-reads the
 * level but reuses the captured price and step. The command goes out on the main stream carrying
 * the caller's success and error callbacks, and a click event follows it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    public class MultiUpgradeButton : MonoBehaviour
    {
        [SerializeField]
        Text _stepText;

        [SerializeField]
        Text _priceText;

        [SerializeField]
        Text _discountText;

        IUpgradableItem _item;
        Item.SkillsSkill _skill;
        Action<Dictionary<string, object>> _onSuccess;
        Action<string> _onError;
        int _currentSkillLevel;
        int _step;
        UserInfo.MoneyCount _upgradeCost;

        public const string EVENT_CLICK = "MultiUpgradeButton.EventClick";

        public void Init(IUpgradableItem item, Item.SkillsSkill skill, Action<Dictionary<string, object>> onSuccess, Action<string> onError)
        {
            _item = item; 
            _skill = skill;
            // The price and step are computed once here; calling Init again refreshes them after
            // the level changes.
            _currentSkillLevel = _item.GetSkillLevel(_skill.Skill.Code);
            _upgradeCost = _skill.GetMultiupgradePrice(_item);
            _step = _skill.GetMultiUpgradeStep(_currentSkillLevel);
            _onSuccess = onSuccess;
            _onError = onError;
            _stepText.GetComponent<SetPhrase>().UpdatePhrase(_step);
            _priceText.text = _upgradeCost.Count.CurrentValue.ToString();
            _discountText.GetComponent<SetPhrase>().UpdatePhrase(Storage.GetStorage().EconomicSettings.MultiSkillUpgradeDiscount);
        }

        [UsedImplicitly]
        public void OnMultiUpgradeClick()
        {
            _currentSkillLevel = _item.GetSkillLevel(_skill.Skill.Code);
            var maxed = _currentSkillLevel >= _skill.LevelMax;
            // A click with too little money, a maxed skill or a step of zero or less does nothing,
            // and no click event is sent.
            if (!UserInfo.GetUserInfo().CheckEnoughMoney(_upgradeCost) || maxed || _step <= 0)
            {
                return;
            }
            var command = new ItemSkillMultiUpgradeCommand(_item, _skill.Skill.Code, _step) { OnSuccess = _onSuccess, OnError = _onError };
            CommandsStreams.Main.OnNext<GameCommandBase>(AuthServerBehaviour.EVENT_SEND_COMMAND, command);
            // Raised right after the command is queued and before any server result arrives.
            CommandsStreams.Main.OnNext(EVENT_CLICK);
        }
    }
}
