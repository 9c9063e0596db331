/*
 * Serializable comparison of one blackboard parameter against Threshold; Greater with Threshold 2
 * passes for 3 and fails for 2.
 */
using System;

namespace Network.AI
{
	[Serializable]
	public class BlackboardCondition
	{
		public Blackboard.Parameters Parameter;
		public Blackboard.Condition Condition;
		public int Threshold;

		public bool Check(Blackboard.Variable variable)
		{
			// A variable for another parameter passes, so only the matching one can fail.
			if (variable.Parameter != Parameter)
			{
				return true;
			}
			
			var value = variable.Value;

			if (    (Condition == Blackboard.Condition.Equal && value == Threshold)
				 || (Condition == Blackboard.Condition.Less && value < Threshold)
				 || (Condition == Blackboard.Condition.Greater && value > Threshold)
				 || (Condition == Blackboard.Condition.LessOrEqual && value <= Threshold)
				 || (Condition == Blackboard.Condition.GreaterOrEqual && value >= Threshold))
			{	
				return true;
			}

			return false;
		}
	}
}
