/*
 * Base for game commands sent to the server: adds a uniqid field and rebuilds cacheable commands
 * from AMF.
 */
using System.Collections.Generic;
using UI;

namespace ServerSide.Commands
{
    public abstract class GameCommandBase : CommandBase
    {
        /// <summary>
        /// LocalCommandCache stores and replays commands for these event names, in this order. Each
        /// name needs a matching case in CreateWithAmf, or its cached entries are skipped.
        /// </summary>
        public static readonly List<string> AbleForCachingCommands = new List<string>
        {
            FinishFightCommand.EVENT,
            "terrorSelectBonus",
            "setValue",
            "dialogComplete",
        };

        [AmfProperty("uniqid")]
        public string Id { get; set; }
        
        protected GameCommandBase(string sq) : base(sq)
        {
            // Sent as uniqid unless a caller sets another value.
            Id = "N/A";
        }

        /// <summary>
        /// Returns null for event names that have no case here.
        /// </summary>
        public static GameCommandBase CreateWithAmf(string eventName, AmfData.CMixArray amf)
        {
            switch (eventName)
            {
                case FinishFightCommand.EVENT: return new FinishFightCommand(amf);
                case "terrorSelectBonus": return new TerrorSelectBonusCommand(amf);
                case "setValue": return new Assets.Scripts.ServerSide.Commands.SetValueCommand(amf);
                case "dialogComplete": return new DialogCompleteCommand(amf);
                default:
                    return null;
            }
        }
    }
}
