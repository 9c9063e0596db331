/*
 * Builds the "coopConfirm" request by copying fields of a CoopInfo into one dictionary sent under
 * "coop", which CommandBase turns into a nested AMF array.
 */
using System.Collections.Generic;
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
    public class CoopConfirmCommand : GameCommandBase
    {
        public const string EVENT = "coopConfirm";

        public CoopConfirmCommand(CoopInfo info) : base(EVENT)
        {
            CoopData = new Dictionary<string, object>();
            CoopData["userId"] = info.UserId;
            // Values are read once, at construction, so later changes to info are not reflected;
            // the start time is sent under "confirmTime".
            CoopData["confirmTime"] = info.StartTime.CurrentValue;
            CoopData["searchTime"] = info.SearchTime.CurrentValue;
            CoopData["terrorId"] = info.TerrorId;
            CoopData["fightIndex"] = info.FightIndex;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("coop")]
        public Dictionary<string, object> CoopData { get; private set; }
    }
}
