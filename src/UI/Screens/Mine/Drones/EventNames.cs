namespace UI.Screens.Mine.Drones
{
    /// <summary>
    /// Command stream keys used by the drone screens, grouped by the class that owns them.
    /// </summary>
    public static class EventNames
    {
        public static class AuthServerBehaviour
        {
            public const string SendCommand = "AuthServerBehaviour.sendCommand";
            public const string SendCommandSync = "AuthServerBehaviour.sendCommandSync";
        }

        public static class DronesServerInformations
        {
            public const string Updated = "DronesServerInformations.Updated";
        }

        public static class NewLevelScreenShower
        {
            public const string EventHandleNewLevelScreen = "NewLevelScreenShower.eventHandleNewLevelScreen";
        }
    }
}
