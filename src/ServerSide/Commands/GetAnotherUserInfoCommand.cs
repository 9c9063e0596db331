/*
 * Asks for another user's info through the getUserInfo event; the given sender id is sent under
 * the AMF key userId.
 */
namespace ServerSide.Commands
{
    public class GetAnotherUserInfoCommand : GameCommandBase
    {
        public const string EVENT = "getUserInfo";

        [AmfProperty("userId")]
        public string InvititationSenderId { get; private set; }

        public GetAnotherUserInfoCommand(string invititationSenderId) : base(EVENT)
        {
            InvititationSenderId = invititationSenderId;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }

    }
}
