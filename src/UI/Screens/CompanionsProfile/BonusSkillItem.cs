/*
 * Fills a bonus-skill row with a skill phrase and an icon, and hides the row when there is nothing
 * to show. For an item it uses the first common skill; for armor it uses the second skill in the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.CompanionsProfile
{
	[Serializable]
	public class BonusSkillItem
	{
		public Image Icon;
		public GameObject Root;
		public Text Text;

		public void Initialize(Item item)
		{
			// The Root is shown or hidden first, so an item with no common skills leaves a hidden
			// row with the old text.
			bool anyBonus = item.CommonSkills.Any();
			Root.SetActive(anyBonus);
			if (anyBonus)
			{
				KeyValuePair<Skill, int> info = item.CommonSkills.First();
				Initialize(info.Key, info.Value);
			}
		}

		public void Initialize(Skill skill, int value)
		{
			var storage = Storage.GetStorage();
			Text.text = BenefitHelper.GetSkillPhrase(skill.Code, value, storage);
			// The icon is optional; rows without an Image only show text.
			if (Icon != null)
				Icon.sprite = StorageAtlasExt.LoadIconSprite(skill);
		}

        public void Initialize(ArmorInfo armorInfo)
        {
            List<Item.SkillsSkill> skills = armorInfo.Item.Skills;
            // Index 1 is read, so the row appears only when the armor has at least two skills. The
            // float value is rounded with Mathf.RoundToInt, so 2.5 becomes 2.
            bool anyBonus = skills.Count > 1;
            Root.SetActive(anyBonus);
            if (anyBonus)
            {
                Item.SkillsSkill info = skills[1];
                Initialize(info.Skill, Mathf.RoundToInt(info.Value));
            }
        }
	}
}
