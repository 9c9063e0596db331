/*
 * Shows a chosen armor's health, coloured against the equipped armor's health, and its ability
 * texts through the shared base logic. Both items are used as ArmorInfo.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.CompanionsProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Armor
{
    [Serializable]
    public class SelectedArmorView : ArmorViewBase
    {
        [SerializeField]
        Text _health;

        [SerializeField]
        UnityEngine.Color _positiveSign = new UnityEngine.Color(0.58f, 0.95f, 0.16f);

        [SerializeField]
        UnityEngine.Color _negativeSign = new UnityEngine.Color(0.6f, 0.23f, 0.22f);

        /// <summary>
        /// This list is separate from the equipped view's list, so each view fills its own texts.
        /// </summary>
        [SerializeField]
        System.Collections.Generic.List<Text> _armorSkillTexts = new System.Collections.Generic.List<Text>();
        
        public void Initialize(IItemInfo selected, IItemInfo equiped)
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            ArmorInfo selectedArmor = selected as ArmorInfo;
            ArmorInfo equipedArmor = equiped as ArmorInfo;

            var selectedHealth = selectedArmor.GetHealth();
            int equipedHealth = equipedArmor.GetHealth();

            _health.text = selectedHealth.ToString();
            // Example: a selected health of 120 against an equipped 100 uses _positiveSign, an
            // equal value uses white, and a lower value uses _negativeSign.
            if (selectedHealth > equipedHealth)
            {
                _health.color = _positiveSign;
            }
            else if (selectedHealth == equipedHealth)
            {
                _health.color = UnityEngine.Color.white;
            }
            else
            {
                _health.color = _negativeSign;
            }

            InitializeArmorSkills(selectedArmor, _armorSkillTexts, _bonusSkill, storage);
        }
    }
}
