/*
 * On a matched game event, calls the named method on this object's components through Unity's
 * SendMessage.
 */
using Network;
using ServerData;
using UnityEngine;
using Yarx;

internal class GameEventHandlerSendMessage : GameEventListener
{
    public string SendMessage;

    public override void OnGameEvent()
    {
        if (!string.IsNullOrEmpty(SendMessage))
            this.gameObject.SendMessage(SendMessage);
    }
}
