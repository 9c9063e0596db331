/*
 * Works out the equipment recommendation after a fight and hands it on. It fetches the weapons
 * last used with the fraction and runs the calculator on them and the fight statistics. It then
 * broadcasts the result on the main command stream and initializes the button with the current and
 * maximum level.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class RecommendationView
    {
        public const string EVENT_SHOW_EQUIPMENT_RECOMENDATION = "RecommendationView.ShowEquipmentRecommendation";
        [SerializeField] private RecommendationButton _equipmentButton;
        private readonly RecommendationCalculator _recommendationCalculator = new RecommendationCalculator();

        public void Initialize(FightStatistic fightStatistic, Fractions fraction)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            List<WeaponInfo> lastWeapons = fraction.GetLastWeapons(userInfo);
            _recommendationCalculator.Initialize(lastWeapons);
            EquipmentRecommendation equipmentRecommendation = _recommendationCalculator.GetEquipmentRecommendation(fightStatistic);
            CommandsStreams.Main.OnNext(EVENT_SHOW_EQUIPMENT_RECOMENDATION, equipmentRecommendation, lastWeapons);
            // For None both levels are -1; the button hides itself in that case.
            var level = _recommendationCalculator.GetLevel(userInfo, equipmentRecommendation, false);
            var maxLevel = _recommendationCalculator.GetLevel(userInfo, equipmentRecommendation, true);
            _equipmentButton.Initialize(equipmentRecommendation, level, maxLevel, lastWeapons);
        }

        public enum EquipmentRecommendation
        {
            /// <summary>
            /// No equipment to recommend; this is also returned when every candidate is fully
            /// upgraded.
            /// </summary>
            None,
            PrimaryWeapon,
            SecondWeapon,
            Armor,
            Ally
        }
    }
}
