namespace UI.Screens.Mine.Drones
{
    /// <summary>
    /// Values of the upgrade screen animator state.
    /// </summary>
    public enum DroneUpgradeState
    {
        Available,
        NotEnoughMoney,
        NotEnoughLaboratory,
        MaxDrone
    }
}
