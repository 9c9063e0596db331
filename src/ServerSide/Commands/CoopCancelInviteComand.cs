/*
 * Builds the "coopCancelInvite" request naming the user whose invitation is cancelled; the
 * constructor argument is sent under the "userId" key.
 */
namespace ServerSide.Commands
{
    public class CoopCancelInviteComand : GameCommandBase
    {
        public const string EVENT = "coopCancelInvite"; 
        
        public CoopCancelInviteComand(string invititationSenderId) : base(EVENT)
        {
            InvititationSenderId = invititationSenderId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("userId")]
        public string InvititationSenderId { get; private set; }
    }
}
