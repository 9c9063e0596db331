/*
 * Reports a finished mission through missionComplete, sending the mission id as id and a results
 * map with the star count under stars and item counts under items.
 */
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class MissionCompleteCommand : GameCommandBase
    {
        public const string EVENT = "missionComplete";

        [AmfProperty("id")]
        public int MissionId { get; private set; }

        [AmfProperty("results")]
        public Dictionary<string, object> Results { get; private set; }

        public MissionCompleteCommand(int missionId, int stars, Dictionary<int, int> itemsCount) : base(EVENT)
        {
            MissionId = missionId;
            Results = new Dictionary<string, object>();
            Results.Add("stars", stars);
            // The int-keyed items dictionary is stored as passed, without re-keying to strings.
            Results.Add("items", itemsCount);
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
