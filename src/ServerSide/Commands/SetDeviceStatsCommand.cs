/*
 * Sends a caller-built dictionary as the "data" payload of a "setDevice" command. The dictionary
 * is kept by reference, so changes the caller makes before serialization appear in what is sent.
 */
using Network;
using ServerSide.Commands;
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class SetDeviceStatsCommand : GameCommandBase
    {
        public const string EVENT = "setDevice";

        public SetDeviceStatsCommand(Dictionary<string, object> data) : 
            base("setDevice")
        {
            Data = data;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("data")]
        public Dictionary<string, object> Data { get; private set; }
    }
}
