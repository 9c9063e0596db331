/*
 * On entering its animator state, builds a game event from the configured event and custom id and
 * sends it to the server, dispatches it locally, or both, as the event's IsSendToServer and
 * IsSendToClient checks say.
 */
using Network;
using UnityEngine;

class StateMachineToGameEvent : StateMachineBehaviour
{

    public GameEvents SendGameEvent;
    public string SendCustomEventId;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Fire();
    }

    private void Fire()
    {
        var data = GameEventData.Create(SendGameEvent, SendCustomEventId);

        if (SendGameEvent.IsSendToServer())
        {
            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", (short)SubCommand.GameEvent, data);
        }
        if (SendGameEvent.IsSendToClient())
        {
            CommandsStreams.Main.OnNext("Connector.gameEvent", data);
        }
    }
}
