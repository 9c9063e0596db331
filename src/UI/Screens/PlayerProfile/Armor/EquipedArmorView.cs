/*
 * Shows the equipped armor's health, name, description, level, grade icon and ability texts, using
 * the IItemInfo passed in as an ArmorInfo.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.CompanionsProfile;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace UI.Screens.PlayerProfile.Armor
{
	[Serializable]
    public class EquipedArmorView : ArmorViewBase
    {
        [SerializeField] 
        Image _grade;

        [SerializeField]
        Text _level;

        [SerializeField]
        Text _armorName;

        [SerializeField]
        Text _description;

        [SerializeField]
        Text _health;

        [SerializeField]
        List<Text> _armorSkillTexts = new List<Text>();

        public void Initialize(IItemInfo selected)
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            ArmorInfo armorInfo = selected as ArmorInfo;

            _health.text = armorInfo.GetHealth().ToString();
            _armorName.text = armorInfo.Item.Title;
            _description.text = armorInfo.Item.Description;

            // Level and max level are shown 1-based, so Level 0 of MaxLevel 4 shows "1/5".
            _level.text = string.Format("{0}/{1}", selected.Level + 1, selected.MaxLevel + 1);
            _grade.sprite = selected.LoadGradeImage();

            // The ability texts are filled by the shared base logic, using this view's own text
            // list and bonus skill item.
            InitializeArmorSkills(armorInfo, _armorSkillTexts, _bonusSkill, storage);
        }
    }
}
