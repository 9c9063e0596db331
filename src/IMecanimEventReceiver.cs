/// <summary>
/// Gets the events that animation clips send by name.
/// </summary>
public interface IMecanimEventReceiver
{
    void EventHandler(string mecanimEvent);
}
