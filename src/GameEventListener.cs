/*
 * Base for components that react to game events. While enabled, it listens on the main command
 * stream for Connector.gameEvent and calls the subclass's OnGameEvent when an event matches.
 * Disabling ends the subscription.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UnityEngine;
using Yarx;

internal abstract class GameEventListener : MonoBehaviour
{
	public GameEvents	GameEvent;
	public string		CustomGameEventId;

	CompositeDisposable _subscriptions;

    public abstract void OnGameEvent();

	private void OnEnable()
	{
	    _subscriptions = new CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<GameEventData>(
		    "Connector.gameEvent",
            OnGameEvent));
	}

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void OnGameEvent(GameEventData data)
	{
        // Matches a built-in event equal to GameEvent, or, when GameEvent is None, a custom id
        // equal to CustomGameEventId.
        if(data.Event != GameEvents.None && data.Event == GameEvent
        || GameEvent == GameEvents.None && CustomGameEventId == data.CustomGameEventId)
        {
            OnGameEvent();
        }
    }
}
