 
/*
 * Reactor screen states; AvailableNext is 0 and so is the default.
 */
namespace UI.Screens.Reactor
{
	public enum ReactorScreenState
	{
		NotEnoughLevel = 1,
		MaxLevel = 3,
		AvailableNext = 0,
	}
}
