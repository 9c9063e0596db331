namespace Assets.Scripts.ServerSide.Commands
{
    /// <summary>
    /// Task status as the server stores it; the value matches QuestInfoBase.StatusType.
    /// </summary>
    public enum Status
    {
        Completed = 3
    }
}
