namespace Network.AI
{
    /// <summary>
    /// Marks objects that the game updates every tick.
    /// </summary>
    public interface IHasUpdate
    {
    }
}
