 
/*
 * Mine screen states with mostly explicit codes; DroneInProgressToStash takes 1 implicitly, after
 * DroneEmpty at 0.
 */
namespace UI.Screens.Mine
{
public enum MineScreenState
	{
		Unknown = -1, 
		DroneEmpty,
		DroneInProgressToStash,
		DroneInProgressFromStashToBase = 7,
		DroneInProgressToMine = 3,
		DroneInProgressToFailedTerror = 9,
		BuyDroneState = 2,
		WaitUnloadMine = 5,
		WaitUnloadStash = 4,
		WaitUnloadFailedTerror = 10,
		NotEnoughtHelicopterDistance = 999,		
	}
}
