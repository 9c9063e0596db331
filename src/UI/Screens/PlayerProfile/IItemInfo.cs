/*
 * Item details for the profile: grade images for the current and next grade, level and maximum
 * level, and whether the user has it equipped. It also gives its recipe, weapon class, skill
 * upgrade data and upgrade costs.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;

namespace UI.Screens.PlayerProfile
{
    public interface IItemInfo : IHasItem
    {
        Sprite LoadGradeImage();
        int Level { get; }
        int MaxLevel { get; }
        bool IsEquiped(UserInfo userInfo);
        ItemRecipes Recipe { get; set; }
        WeaponsClass GetCurrentClass();
        void SetCurrentClass(WeaponsClass weaponsClass);
        UnityBehavior<SkillsUpgradesData> GetSkillsUpgradesData();
        List<PriceStep> GetUpgradeCosts();
        Sprite LoadNextGradeImage();
    }
}
