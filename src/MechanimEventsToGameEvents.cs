/*
 * Maps animation event names to game events through a configurable list. For each incoming
 * parameter, every matching entry builds and sends its own event.
 */
using Network;
using UnityEngine;

internal class MechanimEventsToGameEvents : MonoBehaviour
{
    [System.Serializable]
    public class Event
    {
        public string MechanimEventName;
        public GameEvents SendGameEvent;
        public string SendCustomEventId;
    }

    public Event[] Events;

    public void MechanimEventHandler(string mecanimParameter)
    {
        // The loop does not stop at the first match, so entries with the same name each send an
        // event.
        foreach (var e in Events)
        {
            if (e.MechanimEventName == mecanimParameter)
            {
                var sendData = GameEventData.Create(e.SendGameEvent, e.SendCustomEventId, gameObject);

                // As for the single mapping, server and local delivery depend only on the event
                // type's flags.
                if (e.SendGameEvent.IsSendToServer())
                {
                    CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", GameEventData.MsgType, sendData);
                }

                if (e.SendGameEvent.IsSendToClient())
                {
                    CommandsStreams.Main.OnNext("Connector.gameEvent", sendData);
                }
            }
        }
    }
}
