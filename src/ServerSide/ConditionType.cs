 
/*
 * Kinds of condition, numbered 0 to 5 in declared order.
 */
namespace ServerSide
{
	public enum ConditionType
	{
		Reactor,
		Technology,
		Skill,
		Mission,
		Dialog,
		Language
	}

}//namespace ServerSide
