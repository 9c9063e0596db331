/*
 * Builds the "changeTimezone" request with an integer offset.
 */
namespace ServerSide.Commands
{
    public class ChangeTimeZoneCommand : GameCommandBase
    {
        public const string EVENT = "changeTimezone";

        public ChangeTimeZoneCommand(int timezoneOffset) : base(EVENT)
        {
            TimeZoneOffset = timezoneOffset;
        }

        public override string CommandEvent => EVENT;

        /// <summary>
        /// Unlike the other payload properties here, this one has a public setter, so the offset
        /// can be changed after construction.
        /// </summary>
        [AmfProperty("timezoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}
