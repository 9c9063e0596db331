/*
 * Builds a clientUserEvent command in one of two shapes. The first is a notification status with a
 * single target id. The second is a list of shown notification targets, packed into a dictionary
 * keyed by position.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.ServerSide.Commands
{
  public class ClientUserEventCommand : global::ServerSide.Commands.GameCommandBase
  {
    public enum Type
    {
      CanReceive,
      OpenByNotification,
      ShownNotifications
    }

    public const string EVENT = "clientUserEvent";
    public const string TYPE_CAN_RECEIVE = "canReceiveNotificationByOS";
    public const string TYPE_OPEN_BY_NOTIFICATION = "appWasOpenByNotification";

    public override string CommandEvent { get => EVENT; }

    [global::ServerSide.Commands.AmfProperty( "action_type" )]
    public string ActionType { get; private set; }

    [global::ServerSide.Commands.AmfProperty( "target_id" )]
    public int TargetId { get; private set; }
    
    [global::ServerSide.Commands.AmfProperty( "targets" )]
    public Dictionary<string, object> Targets  { get; private set; }

    /// <summary>
    /// Only OpenByNotification selects appWasOpenByNotification; every other Type value selects
    /// canReceiveNotificationByOS, and Targets stays null.
    /// </summary>
    public ClientUserEventCommand( Type type, int targetId ) 
      : base( EVENT )
    {
      ActionType = type == Type.OpenByNotification ? TYPE_OPEN_BY_NOTIFICATION : TYPE_CAN_RECEIVE;
      TargetId = targetId;
    }

    public ClientUserEventCommand(List<int> targets)
      : base(EVENT)
    {
      ActionType = "shownNotifications";
      Targets = new Dictionary<string, object>();
      // Keys are list positions as strings, so targets [15, 42] become {"0": 15, "1": 42}. An
      // empty list gives an empty dictionary, and TargetId stays 0.
      for ( int i = 0; i < targets.Count; i++ ) {
        int target = targets[ i ];
        Targets[ i.ToString() ] = target;
      }
    }
  }
}
