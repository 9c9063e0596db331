/*
 * Starts a duel search for the given bet id, which is the command's only field and is sent under
 * betId.
 */
using UnityEngine;

namespace ServerSide.Commands
{
  public class DuelSearchCommand : GameCommandBase
  {
    public const string EVENT = "duelSearch";

    [AmfProperty( "betId" )]
    public int BetId { get; private set; }

    public override string CommandEvent => EVENT;

    public DuelSearchCommand( int betId ) : base( EVENT )
    {
      BetId = betId;
    }
  }
}
