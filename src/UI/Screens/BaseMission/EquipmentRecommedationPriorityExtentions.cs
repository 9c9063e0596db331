/*
 * Converts a server equipment priority type into the matching RecommendationView recommendation,
 * for example weapon2 into SecondWeapon and companion into Ally.
 */
using static ServerData.RecommendSettings;
using System;

namespace UI.Screens.BaseMission
{
    public static class EquipmentRecommedationPriorityExtentions
    {
        public static RecommendationView.EquipmentRecommendation ToEquipmentRecommendationEnum(this EquipmentPriorityItem.TypesE type)
        {
            switch (type)
            {
                case EquipmentPriorityItem.TypesE.None:
                    return RecommendationView.EquipmentRecommendation.None;
                case EquipmentPriorityItem.TypesE.weapon1:
                    return RecommendationView.EquipmentRecommendation.PrimaryWeapon;
                case EquipmentPriorityItem.TypesE.weapon2:
                    return RecommendationView.EquipmentRecommendation.SecondWeapon;
                case EquipmentPriorityItem.TypesE.armor:
                    return RecommendationView.EquipmentRecommendation.Armor;
                case EquipmentPriorityItem.TypesE.companion:
                    return RecommendationView.EquipmentRecommendation.Ally;
                default:
                    // A value without a case here throws instead of falling back to None, so each
                    // new TypesE member needs its own case.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
