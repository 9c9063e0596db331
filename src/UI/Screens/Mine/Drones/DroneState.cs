 
/*
 * Drone UI states: Unknown is -1, Default is 0, and the rest count up to NeedUnloadingFailedTerror
 * at 7.
 */
namespace UI.Screens.Mine.Drones
{
    public enum DroneState
    {
        Unknown = -1,
        Default,
        AvailableToSend,
        Sended,
        AvailableToBuy,
        NeedUnloadingMine,
        NotAvailableToBuy,
        NeedUnloadingStash,
        NeedUnloadingFailedTerror,
    }
}
