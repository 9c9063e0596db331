/*
 * Confirms a duel by sending the dictionary produced by PvpInfo.ToJson under the pvp key, built
 * once at construction.
 */
using System.Collections.Generic;
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
  public class DuelConfirmCommand : GameCommandBase
  {
    public const string EVENT = "duelConfirm";
    

    [AmfProperty( "pvp" )]
    public Dictionary<string, object> DuelData { get; private set; }

    public override string CommandEvent => EVENT;

    public DuelConfirmCommand( PvpInfo info ) : base( EVENT )
    {
      DuelData = info.ToJson();
    }

  }
}
