/*
 * Tells the server that an item or technology reached a shown state, sending its id and the state
 * as an integer. The public Exec overloads build the command. The private Exec caches it locally,
 * sets its callbacks and posts it on the main command stream under
 * AuthServerBehaviour.sendCommand. On success the cache entry is dropped and
 * EVENT_CONTENT_MARKED_AS_SHOWN is published with the id and state.
 */
using System.Collections.Generic;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using UnityEngine;

namespace Assets.Scripts.ServerSide.Commands
{
  public class MarkContentShownCommand : global::ServerSide.Commands.GameCommandBase
  {
    public const string EVENT_CONTENT_MARKED_AS_SHOWN = "MarkContentShownCommand.OnContentShow";
    
    public const string EVENT = "markContentShown";

    public override string CommandEvent { get => EVENT; }

    [global::ServerSide.Commands.AmfProperty("id")]
    public int ContentId { get; private set; }

    [global::ServerSide.Commands.AmfProperty("value")]
    public int Value { get; private set; }

    public MarkContentShownCommand(): base( EVENT )
    {
      
    }

    public MarkContentShownCommand( Item item, global::ServerSide.UserInfo.ShownState state ) : this() 
    {
      ContentId = item.Id;
      Value = (int)state; 
    }

    public MarkContentShownCommand( Technology tech, global::ServerSide.UserInfo.ShownState state ) : this() 
    {
      ContentId = tech.Id;
      Value = (int)state; 
    }

    public static void Exec( Item item )
    {
      var command = new MarkContentShownCommand( item, global::ServerSide.UserInfo.ShownState.Visited );
      Exec( command );
    }

    public static void Exec( Technology tech, Technology.LearningStateE learningState )
    {
      var state = Technology.ConvertLearningStateToShownState(learningState);
      var command = new MarkContentShownCommand( tech, state );
      Exec( command );
    }

    static void Exec( MarkContentShownCommand command )
    {
      // The success callback captures this encoded form, so the cache entry removed is the one
      // made for this command.
      var encoded = global::ServerSide.Commands.LocalCommandCache.Cache( command, false );
      command.OnSuccess = delegate (Dictionary<string, object> data) 
      {
        global::ServerSide.Commands.LocalCommandCache.RemoveCachedCommand( command.CommandEvent, encoded );
        // Value is cast back to ShownState, so listeners get the enum that the constructor stored
        // as an int.
        CommandsStreams.Main.OnNext<int, global::ServerSide.UserInfo.ShownState>( EVENT_CONTENT_MARKED_AS_SHOWN, command.ContentId, (global::ServerSide.UserInfo.ShownState)command.Value );
      };
      command.OnError = Debug.LogError;
      CommandsStreams.Main.OnNext<global::ServerSide.Commands.GameCommandBase>( "AuthServerBehaviour.sendCommand", command );
    }
  }
}
