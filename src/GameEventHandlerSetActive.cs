/*
 * On a matched game event, sets this object and its children to the SetActive value.
 */
using Network;
using ServerData;
using UnityEngine;
using Yarx;

internal class GameEventHandlerSetActive : GameEventListener
{
    public bool SetActive;

    public override void OnGameEvent()
    {
        this.gameObject.SetActiveRecursively(SetActive);
    }
}
