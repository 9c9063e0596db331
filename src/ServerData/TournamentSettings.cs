/*
 * Reads tournament timing settings from a server data record: an id, delta save frequency, delta
 * lookup interval, table update cooldown and a previous-tournament display cooldown.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    public class TournamentSettings : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly int DeltaSaveFrequency;
        public readonly int DeltaLookupInterval;
        public readonly int TableUpdateCooldown;
        public readonly float PreviousTournamentShowCooldown;

        public TournamentSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out Id, "id");
            values.Get(out DeltaSaveFrequency, "deltaSaveFrequency");
            values.Get(out DeltaLookupInterval, "deltaLookupInterval");
            values.Get(out TableUpdateCooldown, "tableUpdateCooldown");
            // This key starts with a capital letter, unlike the other keys, and must match the
            // data exactly.
            values.Get(out PreviousTournamentShowCooldown, "PreviousTournamentShowCooldown");

        }

    }

}
