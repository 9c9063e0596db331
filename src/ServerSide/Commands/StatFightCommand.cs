/*
 * Sends a caller-built dictionary as the "result" payload of a "statFight" command; the dictionary
 * is kept by reference and not checked.
 */
using Network;
using ServerSide.Commands;
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class StatFightCommand : GameCommandBase
    {
        public const string EVENT = "statFight";

        public StatFightCommand(Dictionary<string, object> result) :
            base("statFight")
        {
            Result = result;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("result")]
        public Dictionary<string, object> Result { get; private set; }
    }
}
