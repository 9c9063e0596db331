/*
 * Wraps one restriction condition from server data as a kind tag plus its payload. Create checks
 * the struct's condition kinds in a fixed order (technology, building, skill, mission, dialog,
 * language) and stores the first match with its ConditionType. Callers read ConditionType first,
 * then either cast ConditionObject or use the two typed accessors.
 */
using ServerData;

namespace ServerSide
{
	public class Condition
	{
		public ConditionType ConditionType { get; private set; }

        public object ConditionObject { get; private set; }

        public ServerData.RestrictionType.Restriction.ConditionStruct.BuildingRestriction ConditionAsBuilding
        {
            // The `as` cast returns null when the payload is of another kind, so callers get null
            // rather than an exception.
            get { return ConditionObject as ServerData.RestrictionType.Restriction.ConditionStruct.BuildingRestriction; }
        }

        public ServerData.RestrictionType.Restriction.ConditionStruct.TechnologyRestriction ConditionAsTechnology
        {
            get { return ConditionObject as ServerData.RestrictionType.Restriction.ConditionStruct.TechnologyRestriction; }
        }

        /// <summary>
        /// Private, so every instance is made by Create, which keeps the tag and the payload
        /// matched.
        /// </summary>
        private Condition(ConditionType conditionType, object condition)
		{
			ConditionType = conditionType;
            ConditionObject  = condition;
		}

        public static Condition Create(RestrictionType.Restriction.ConditionStruct condition)
        {
            if (condition.ConditionIsTechnology())
            {
                return new Condition(ConditionType.Technology, condition.ConditionAsTechnology());
            }

            if (condition.ConditionIsBuilding())
            {
                // A building condition gets the Reactor tag, so code that switches on
                // ConditionType finds building conditions under that case and reads them through
                // ConditionAsBuilding.
                return new Condition(ConditionType.Reactor, condition.ConditionAsBuilding());
            }

            if (condition.ConditionIsSkill())
            {
                return new Condition(ConditionType.Skill, condition.ConditionAsSkill());
            }

            if (condition.ConditionIsMission())
            {
                return new Condition(ConditionType.Mission, condition.ConditionAsMission());
            }

            if (condition.ConditionIsDialog())
            {
                return new Condition(ConditionType.Dialog, condition.ConditionAsDialog());
            }

            if (condition.ConditionIsLang())
            {
                return new Condition(ConditionType.Language, condition.ConditionAsLang());
            }

            // When the struct matches none of the checked kinds, no Condition is made and the
            // caller gets null.
            return null;
        }
	}
}
