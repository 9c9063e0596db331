
/*
 * Looks up a globe point for a given stash id.
 */
namespace UI.Screens.BaseMission
{
	public interface IPointContainer
	{
		GlobePoint GetGlobePoint(int stashId);
	}
}
