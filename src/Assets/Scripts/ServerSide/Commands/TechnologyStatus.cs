namespace Assets.Scripts.ServerSide.Commands
{
    /// <summary>
    /// Technology status as the server stores it; Completed is the last shown state, with the
    /// discount reached.
    /// </summary>
    public enum TechnologyStatus
    {
        Completed = 4
    }
}
