/// <summary>
/// Events of a fight's scripted flow, sent between the client and the server as their ordinal.
/// </summary>
public enum GameEvents
{
    None,
    IntroFinished,
    RunOutPlayersWhenIntro,
    FinishRunToExitPoint,
    CustomEvent
}
