/*
 * Chooses which piece of equipment to recommend upgrading after a fight. Initialize must run
 * first: it caches the user info, the storage and the weapons used, and turns the storage priority
 * list into a lookup. GetEquipmentRecommendation gathers the candidates and sorts them with
 * Comparer by the upgrade progress from GetEquipmentProgress, which in turn reads levels through
 * GetLevel.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class RecommendationCalculator
    {
        private Dictionary<RecommendationView.EquipmentRecommendation, int> _equipmentPriority = new Dictionary<RecommendationView.EquipmentRecommendation, int>();
        private UserInfo _userInfo;
        private Storage _storage;
        private List<WeaponInfo> _usedWeapons;

        public void Initialize(List<WeaponInfo> usedWeapons)
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            _usedWeapons = usedWeapons;

            // A type's priority is its index in the settings list, and lower values sort first; if
            // a type appears twice, its last index wins.
            for (var i = 0; i < _storage.RecommendSettings.EquipmentPriority.Count; i++)
            {
                var item = _storage.RecommendSettings.EquipmentPriority[i];
                var itemEnum = item.Type.ToEquipmentRecommendationEnum();
                _equipmentPriority[itemEnum] = i;
            }
        }

        /// <summary>
        /// Weapons come from the cached list by slot, while armor and companion come from the given
        /// user info. A return of -1 means no companion is selected or the kind has no level, which
        /// includes None.
        /// </summary>
        public int GetLevel(UserInfo userInfo, RecommendationView.EquipmentRecommendation equipment, bool max)
        {
            switch (equipment)
            {
            case RecommendationView.EquipmentRecommendation.PrimaryWeapon:
                var wpn1 = _usedWeapons[0];
                return (max) ? wpn1.GetMaxLevel() : wpn1.GetLevel();
            case RecommendationView.EquipmentRecommendation.SecondWeapon:
                var wpn2 = _usedWeapons[1];
                return (max) ? wpn2.GetMaxLevel() : wpn2.GetLevel();
            case RecommendationView.EquipmentRecommendation.Armor:
                return (max) ? userInfo.Armor.GetMaxLevel() : userInfo.Armor.GetLevel();
            case RecommendationView.EquipmentRecommendation.Ally:
                var id = userInfo.CompanionId.CurrentValue;
                if (id != -1)
                {
                    CompanionInfo companion = userInfo.Companions.Find(c => id == c.Id);
                    return (max) ? companion.GetMaxLevel() : companion.GetLevel();
                }
                return -1;
            default:
                return -1;
            }
        }

        public float GetEquipmentProgress(UserInfo userInfo, RecommendationView.EquipmentRecommendation equipment)
        {
            float level = GetLevel(userInfo, equipment, false);
            float maxLevel = GetLevel(userInfo, equipment, true);
            // Computed as floats; for example, level 3 of 12 gives 0.25. When both calls return -1
            // the result is 1, so None and a missing companion both count as fully upgraded.
            return level / maxLevel;
        }

        private bool IsUsedWeapon(FightStatistic statistic, int weaponId)
        {
            // A weapon counts as used only if the fight recorded nonzero damage for its id.
            return statistic.WeaponDamage.ContainsKey(weaponId) && statistic.WeaponDamage[weaponId] != 0;
        }

        public RecommendationView.EquipmentRecommendation GetEquipmentRecommendation(FightStatistic statistic)
        {
            // Ally and Armor are always candidates; weapons join only if they were used in this
            // fight.
            var equipment = new List<RecommendationView.EquipmentRecommendation>
            {
                RecommendationView.EquipmentRecommendation.Ally,
                RecommendationView.EquipmentRecommendation.Armor
            };
            var primaryWeaponId = _usedWeapons[0].Id;
            var secondaryWeaponId = _usedWeapons[1].Id;
            if (IsUsedWeapon(statistic, primaryWeaponId))
            {
                equipment.Add(RecommendationView.EquipmentRecommendation.PrimaryWeapon);
            }
            if (IsUsedWeapon(statistic, secondaryWeaponId))
            {
                equipment.Add(RecommendationView.EquipmentRecommendation.SecondWeapon);
            }
            equipment.Sort(Comparer);
            // After the ascending sort, the first entry has the lowest progress, so if it is about
            // 1, every candidate is maxed and nothing is recommended. For example, Armor 0.3, Ally
            // 0.5 and primary weapon 0.8 gives Armor.
            float minUpgradeLevel = GetEquipmentProgress(_userInfo, equipment[0]);
            bool isCompleted = Mathf.Approximately(minUpgradeLevel, 1);
            if (isCompleted)
            {
                return RecommendationView.EquipmentRecommendation.None;
            }
            return equipment[0];
        }

        private int Comparer(RecommendationView.EquipmentRecommendation left, RecommendationView.EquipmentRecommendation right)
        {
            float leftProgress = GetEquipmentProgress(_userInfo, left);
            float rightProgress = GetEquipmentProgress(_userInfo, right);
            // Equal progress falls back to the configured priority, so every compared type must be
            // in the settings list or the lookup throws.
            if (Mathf.Approximately(leftProgress, rightProgress))
            {
                var leftPriority = _equipmentPriority[left];
                var rightPriority = _equipmentPriority[right];
                return leftPriority.CompareTo(rightPriority);
            }
            return leftProgress.CompareTo(rightProgress);
        }
    }
}
