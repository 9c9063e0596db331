/*
 * Reports a holographic table count through the holographicTableStat event; the constructor's
 * count is sent unchanged under the short key cnt.
 */
namespace ServerSide.Commands
{
    public class HolographicTableStatCommand : GameCommandBase
    {
        public const string EVENT = "holographicTableStat";

        [AmfProperty("cnt")]
        public int Count { get; private set; }

        public HolographicTableStatCommand(int count) : base(EVENT)
        {
            Count = count;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
