/*
 * Shared by the equipped and selected armor views to fill one text per ability group of an armor,
 * hide the unused texts, and initialize the bonus skill item. Each group shows one of three
 * things: a future-level phrase, the first skill of an item inserted in one of its slots, or a
 * phrase for an empty slot.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.CompanionsProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Armor
{
	public class ArmorViewBase
    {
        [SerializeField]
        protected BonusSkillItem _bonusSkill;

        protected static void InitializeArmorSkills(ArmorInfo armorInfo, List<Text> skillTexts, BonusSkillItem bonusSkill, ServerData.Storage storage)
        {
            ServerData.Item.Armor armor = armorInfo.Item.TypeAsArmor();
            List<ServerData.Item.Armor.ArmorAbilityStruct> allAbilities = armor.Abilities;
            List<IGrouping<int, ServerData.Item.Armor.ArmorAbilityStruct>> skillsGroupedByLevel = allAbilities.GroupBy(ability => ability.Group).ToList();

            for (var skillIndex = 0; skillIndex < skillsGroupedByLevel.Count; skillIndex++)
            {
                var groupedAbility = skillsGroupedByLevel[skillIndex];
                // Group keys are 1-based positions in skillTexts, so group 2 uses skillTexts[1].
                Text skillText = skillTexts[groupedAbility.Key - 1];
                skillText.gameObject.SetActive(true);

                bool hasReachedLevel = HasReachedLevel(groupedAbility, armorInfo);

                if (hasReachedLevel == false)
                {
                    skillText.text = GeneratorUtils.GetPhrase(storage, "AbilityFutureText").F(groupedAbility.First().Level);
                }
                else
                {
                    // Slot ids are the 1-based positions of the group's abilities in the armor's
                    // full ability list, so abilities at indices 0 and 3 give slots 1 and 4.
                    var ids = groupedAbility.Select(ability => allAbilities.IndexOf(ability) + 1).ToList();

                    ServerData.Item inserted = GetInserted(ids, armorInfo);

                    if (inserted != null)
                    {
                        ServerData.Item.SkillsSkill firstSkill = inserted.Skills.First();
                        skillText.text = firstSkill.Skill.GetTitle("AbilityDefaultText", firstSkill.Value);
                    }
                    else
                    {
                        skillText.text = GeneratorUtils.GetPhrase(storage, "AbilityNewText");
                    }
                }
            }

            // Texts are hidden from the group count upward, which lines up with the texts shown
            // only when group keys run from 1 to n without gaps.
            for (int i = skillsGroupedByLevel.Count; i < skillTexts.Count; i++)
            {
                Text skillText = skillTexts[i];
                skillText.gameObject.SetActive(false);
            }

            bonusSkill.Initialize(armorInfo);
        }

        /// <summary>
        /// Returns the item in the first slot, in list order, that holds one, or null if none does.
        /// </summary>
        private static ServerData.Item GetInserted(List<int> slotIds, ArmorInfo armorInfo)
        {
            for (var index = 0; index < slotIds.Count; index++)
            {
                int slotId = slotIds[index];
                if (armorInfo.InsertedSlotItems.ContainsKey(slotId))
                {
                    return armorInfo.InsertedSlotItems[slotId];
                }
            }

            return null;
        }

        private static bool HasReachedLevel(IGrouping<int, ServerData.Item.Armor.ArmorAbilityStruct> groupedAbility, ArmorInfo armorInfo)
        {
            // Example: an armor at level 2 reaches a group that holds any ability of Level 3 or
            // lower.
            return groupedAbility.Any(ability => ability.Level <= armorInfo.GetLevel() + 1);
        }
	}
}
