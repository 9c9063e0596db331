/*
 * Helpers over Target records: description texts come from Data when it implements ITarget, the
 * statistic id and value are read off the target, and dialog base locations are mapped onto the UI
 * scene types.
 */
using Assets.Scripts.Common;
using static UI.BottomConroller;

namespace ServerData
{
    public static class TargetExtension
    {
        // That's to make targets type name for dialogs. We use this to distinguish when the same Quest dialog appear twice in different dialogsets within one quest.
        public const string QUEST_ID_POSTFIX = "Quest";
        public const string QUEST_GOAL_POSTFIX = "QuestGoal";


        public static string GetDiscountDescription(this Target discountTarget, Storage storage, int currentValue)
        {
            ITarget target = discountTarget.Data as ITarget;
            // When Data is not an ITarget the method logs a warning naming the statistic type and
            // returns an empty string instead of throwing; the goal description below follows the
            // same rule.
            if (target == null)
            {
                UnityEngine.Debug.LogWarning("Can't make discount description for " + discountTarget.StatisticType);
                return string.Empty;
            }
            return target.GetDescription(storage, discountTarget.StatisticType, currentValue);
        }

		public static string GetQuestGoalDescription(this Target discountTarget, Storage storage)
		{
			ITarget target = discountTarget.Data as ITarget;
			if (target == null)
			{
				UnityEngine.Debug.LogWarning("Can't make goal description for " + discountTarget.StatisticType);
				return string.Empty;
			}
			return target.GetGoalDescription(storage, discountTarget.StatisticType);
		}

        public static string GetStatisticId(this Target discountTarget)
        {
            // Lower camel case of the StatisticType enum name, produced by Utils.ToLowerCamelCase.
            return Utils.ToLowerCamelCase(discountTarget.StatisticType.ToString());
        }
        public static int GetValue(this Target discountTarget)
        {
            ITarget target = discountTarget.Data as ITarget;
            // Targets whose Data is not an ITarget report a value of 0.
            return target != null ? target.TargetValue : 0;
        }

        public static BaseSceneType ToBaseSceneType(this Target.DialogComplete.BaseLocationsE baseLocation)
        {
            switch (baseLocation)
            {
                case Target.DialogComplete.BaseLocationsE.headQuarters:
                    return BaseSceneType.Hq;
                case Target.DialogComplete.BaseLocationsE.laboratory:
                    return BaseSceneType.Lab;
                case Target.DialogComplete.BaseLocationsE.center:
                    return BaseSceneType.Center;
                case Target.DialogComplete.BaseLocationsE.workshop:
                    // The workshop location opens the Production scene.
                    return BaseSceneType.Production;
                case Target.DialogComplete.BaseLocationsE.hangar:
                    return BaseSceneType.Hangar;
                // Any location not listed here maps to None.
                default:
                    return BaseSceneType.None;
            }
        }
    }
}
