/*
 * Listens like any GameEventListener, but its handler is empty, so a match does nothing.
 */
using Network;
using ServerData;

internal class GameEventSender : GameEventListener
{
    public string SendCustomEventId;
    public override void OnGameEvent()
    {}
}
