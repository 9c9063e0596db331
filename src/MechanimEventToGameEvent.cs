/*
 * When an animation event's parameter equals the configured name, builds one game event. It sends
 * that event to the server and to the local client, each only when its flag for the event type is
 * set.
 */
using Network;
using UnityEngine;

internal class MechanimEventToGameEvent : MonoBehaviour
{
    public string MechanimEventName;
    public GameEvents SendGameEvent;
    public string SendCustomEventId;

    public void MechanimEventHandler(string mecanimParameter)
    {
        if (MechanimEventName == mecanimParameter)
        {
            var sendData = GameEventData.Create(SendGameEvent, SendCustomEventId, gameObject);

            // The server and client checks are independent, so one event can go to both, to one or
            // to neither.
            if (SendGameEvent.IsSendToServer())
            {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", GameEventData.MsgType, sendData);
            }

            if (SendGameEvent.IsSendToClient())
            {
                CommandsStreams.Main.OnNext("Connector.gameEvent", sendData);
            }
        }
    }
}
