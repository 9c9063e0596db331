/*
 * Republishes each Mecanim animation event on the message stream, together with this component's
 * game object.
 */
using UnityEngine;

public class MecanimEventBroadcaster : MonoBehaviour, IMecanimEventReceiver
{
    public const string EVENT_MECANIM_EVENT = "MecanimEventBroadcaster.MecanimEvent";

    public void EventHandler(string mecanimParameter)
    {
        CommandsStreams.Main.OnNext(EVENT_MECANIM_EVENT, mecanimParameter, gameObject);
    }
}
