/*
 * Builds the "auth" request directly on CommandBase rather than GameCommandBase; it carries
 * identity, key, country and language values, plus a reconnect id when the longer constructor is
 * used.
 */
namespace ServerSide.Commands
{
    public class AuthCommand : CommandBase
    {
        public const string EVENT = "auth";

        public AuthCommand(int eid, string cid, string key, string country, string lang) : base(EVENT)
        {
            // Set explicitly to false so that this command is not flagged as awaiting a reply.
            IsWaitResponse = false;
            Eid = eid;
            Cid = cid;
            Key = key;
            Country = country;
            Lang = lang;
        }

        /// <summary>
        /// Chains to the five-argument constructor first, so every other field is set before
        /// ReconnectUniqId; the shorter constructor leaves it null, and that null is still written
        /// under "reconnectUniqid".
        /// </summary>
        public AuthCommand(int eid, string cid, string key, string country, string lang, string reconnectUniqId) :
            this(eid, cid, key, country, lang)
        {
            ReconnectUniqId = reconnectUniqId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("eid")]
        public int Eid { get; private set; }

        [AmfProperty("cid")]
        public string Cid { get; private set; }

        [AmfProperty("key")]
        public string Key { get; private set; }

        [AmfProperty("country")]
        public string Country { get; private set; }

        [AmfProperty("lang")]
        public string Lang { get; private set; }

        [AmfProperty("reconnectUniqid")]
        public string ReconnectUniqId { get; private set; }
    }
}
