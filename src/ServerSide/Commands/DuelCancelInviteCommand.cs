
/*
 * Cancels a duel invite by sending the given sender id under the key userId rather than under a
 * sender-named key.
 */
namespace ServerSide.Commands
{
  public class DuelCancelInviteCommand : GameCommandBase 
  {
    public const string EVENT = "duelCancelInvite";
    
    [AmfProperty( "userId" )]
    public string SenderId { get; private set; }

    public override string CommandEvent {
      get => EVENT;
    }

    public DuelCancelInviteCommand( string senderId ) : base( EVENT ) 
    {
      SenderId = senderId;
    }
  }
}
