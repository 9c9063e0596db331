/// <summary>
/// IsSendToClient is true for every event. IsSendToServer scans the public, mutable
/// _sendToServerEvents array, which as initialised holds only IntroFinished and
/// RunOutPlayersWhenIntro.
/// </summary>
public static class GameEventsExt
{
    public static bool IsSendToClient(this GameEvents gameEvent)
    {
        return true;
    }

    public static bool IsSendToServer(this GameEvents gameEvent)
    {
        foreach (var sendToServerEvent in _sendToServerEvents)
        {            
            if (sendToServerEvent == gameEvent)
            {
                return true;
            }
        }

        return false;
    }

    public static GameEvents[] _sendToServerEvents = new GameEvents[]
    {
        GameEvents.IntroFinished,
        GameEvents.RunOutPlayersWhenIntro
    };
}
