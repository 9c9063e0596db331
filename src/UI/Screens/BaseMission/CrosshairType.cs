namespace UI.Screens.BaseMission
{
    /// <summary>
    /// Values of the globe crosshair animator. Default (-1) means no target and the other negative
    /// values hide the fight button; globe point types without an own value are cast straight,
    /// so the own values start above them. Terror levels follow TerrorLevel1 by complexity.
    /// </summary>
    public enum CrosshairType
    {
        UnavailableLostTerror = -4,
        UnavailableWithoutDrone = -3,
        Unavailable = -2,
        Default = -1,
        Mission = 0,
        Base = 20,
        DailyQuest,
        Sector,
        Hidden,
        NationalGuard,
        Boss,
        Antiaircraft,
        TerrorLevel1 = 30
    }
}
