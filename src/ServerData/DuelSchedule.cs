/*
 * Holds one duel schedule entry read from JSON: the event, PvP size and mission it refers to, a
 * list of bet options, two multipliers and four combat modifiers. The three ids are kept raw and
 * resolved through Storage on each property read. Every float defaults to 0 when absent, so a
 * missing modifier reads as 0, not as 1.
 */
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class DuelSchedule: ContentEntity
    {
        public Storage Storage; public readonly int Id; private readonly int _EventId; public List<BetsStruct> Bets; private readonly int _SizeId; public readonly float BetMultiplier; public readonly float TaskBonusMult; private readonly int _MissionId; public readonly int FragsLimit; public readonly float BarrelHpModifier; public readonly float CoverHpModifier; public readonly float BarrelDamageModifier; public readonly float ReduceDamageModifier;
        public DuelSchedule(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            getValues.Get(out _EventId, "eventId", 0);
            // Each element of the bets array becomes a BetsStruct; elements that are not
            // dictionaries are passed on as null.
            Bets = InitArrayBets(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "bets"));
            getValues.Get(out _SizeId, "sizeId", 0);
            getValues.Get(out BetMultiplier, "betMultiplier", (float) 0);
            getValues.Get(out TaskBonusMult, "taskBonusMult", (float) 0);
            getValues.Get(out _MissionId, "missionId", 0);
            getValues.Get(out FragsLimit, "fragsLimit", 0);
            getValues.Get(out BarrelHpModifier, "barrelHpModifier", (float) 0);
            getValues.Get(out CoverHpModifier, "coverHpModifier", (float) 0);
            getValues.Get(out BarrelDamageModifier, "barrelDamageModifier", (float) 0);
            getValues.Get(out ReduceDamageModifier, "reduceDamageModifier", (float) 0);
        }
    
        public Events EventId { get { return this.GetFrom(Storage.Events, _EventId, "EventId"); } }
        public PvpSizes SizeId { get { return this.GetFrom(Storage.PvpSizes, _SizeId, "SizeId"); } }
        public Mission MissionId { get { return this.GetFrom(Storage.Missions, _MissionId, "MissionId"); } }
        private List<BetsStruct> InitArrayBets(Storage storage, List<object> data)
        {
            var result = new List<BetsStruct>();
            foreach (var item in data) result.Add(new BetsStruct(storage, item as Dictionary<string, object>));
            return result;
        }
        /// <summary>
        /// One bet option: a Money amount built from the nested "bet" hash, with a count and a
        /// frags multiplier kept as whole numbers.
        /// </summary>
        public class BetsStruct: ContentEntity
        {
            public Storage Storage; public readonly Money Bet; public readonly int Count; public readonly int FragsMultiplier;
            public BetsStruct(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                  // Bet is built with the Storage field assigned just above, which holds the same
                  // object as the storage parameter.
                  Bet = new Money(Storage, GetHash(data, "bet"));
                getValues.Get(out Count, "count", 0);
                getValues.Get(out FragsMultiplier, "fragsMultiplier", 0);
            }
        }
    }
}
