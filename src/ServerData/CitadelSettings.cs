/*
 * Holds a citadel's settings read from one parsed JSON dictionary. Plain numbers are copied into
 * readonly fields. Links to the globe point, mission, store and globe sector are kept as integer
 * ids and resolved through the shared Storage only when their properties are read, so those
 * entries only need to exist by then. Reputation and population tiers arrive as JSON arrays and
 * become lists of nested item objects, each built from its own dictionary with the same Storage.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class CitadelSettings : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        private readonly Int32 _Point;
        /// <summary>
        /// Each read calls GetFrom with the stored id and the property name, which repeats the
        /// lookup on every access. The other three linked properties work the same way.
        /// </summary>
        public GlobePoints Point { get { return GetFrom(Storage.GlobePoints, _Point, "Point"); } }
        private readonly Int32 _Mission;
        public Mission Mission { get { return GetFrom(Storage.Missions, _Mission, "Mission"); } }
        private readonly Int32 _Store;
        public Store Store { get { return GetFrom(Storage.Stores, _Store, "Store"); } }
        private readonly Int32 _GlobeSector;
        public GlobeSectors GlobeSector { get { return GetFrom(Storage.GlobeSectors, _GlobeSector, "GlobeSector"); } }
        public System.Collections.Generic.List<ReputationsItem> Reputations;
        public readonly Int32 ReputationsForStoreOperations;
        public System.Collections.Generic.List<PopulationsItem> Populations;

        public CitadelSettings(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            getValue.Get(out _Point, "point");
            getValue.Get(out _Mission, "mission");
            getValue.Get(out _Store, "store");
            getValue.Get(out _GlobeSector, "globeSector");
            // Each array element is passed on through an as-cast to a dictionary, so an element
            // that is not a JSON object reaches the ReputationsItem constructor as null.
            Reputations = InitArrayReputations(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "reputations"));
            getValue.Get(out ReputationsForStoreOperations, "reputationsForStoreOperations");
            Populations = InitArrayPopulations(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "populations"));
        }

        

        /// <summary>
        /// Creates one ReputationsItem per element, in array order, and an empty array gives an
        /// empty list.
        /// </summary>
        private System.Collections.Generic.List<ReputationsItem> InitArrayReputations(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<ReputationsItem>();
            foreach (var item in data) result.Add(new ReputationsItem(storage, item as System.Collections.Generic.Dictionary<string, object>));
            return result;
        }
        /// <summary>
        /// Follows the same pattern as InitArrayReputations and produces PopulationsItem objects in
        /// array order.
        /// </summary>
        private System.Collections.Generic.List<PopulationsItem> InitArrayPopulations(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<PopulationsItem>();
            foreach (var item in data) result.Add(new PopulationsItem(storage, item as System.Collections.Generic.Dictionary<string, object>));
            return result;
        }
        

        /// <summary>
        /// Represents one reputation tier: a threshold with its discount, bonus count, bonus period
        /// and reduce value, plus a status phrase resolved from Storage.Phrases by id.
        /// </summary>
        public class ReputationsItem : ContentEntity
        {
            public Storage Storage;

            public readonly Int32 Reputation;
            private readonly Int32 _Status;
            /// <summary>
            /// The status phrase is looked up anew on every read, and only the integer id is
            /// stored.
            /// </summary>
            public Phrases Status { get { return GetFrom(Storage.Phrases, _Status, "Status"); } }
            public readonly Single Discount;
            public readonly Int32 Bonuses;
            public readonly TimeSpan BonusPeriod;
            public readonly Int32 Reduce;

            public ReputationsItem(
                Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
            {
                Storage = storage;
                var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

                getValue.Get(out Reputation, "reputation");
                getValue.Get(out _Status, "status");
                getValue.Get(out Discount, "discount");
                getValue.Get(out Bonuses, "bonuses");
                // bonusPeriod is read as a whole number of seconds through JsonGetIntAlways rather
                // than getValue.Get. For example, 3600 becomes a one-hour TimeSpan.
                BonusPeriod = TimeSpan.FromSeconds(Assets.Scripts.Common.JsonUtils.JsonGetIntAlways("bonusPeriod", data));
                getValue.Get(out Reduce, "reduce");
            }

            

        }

        /// <summary>
        /// Represents one population tier with a growth speed and a store slot count, and it holds
        /// no links to other Storage tables.
        /// </summary>
        public class PopulationsItem : ContentEntity
        {
            public Storage Storage;

            public readonly Int32 Population;
            public readonly Single GrowSpeed;
            public readonly Int32 StoreSlots;

            public PopulationsItem(
                Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
            {
                Storage = storage;
                var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

                getValue.Get(out Population, "population");
                getValue.Get(out GrowSpeed, "growSpeed");
                getValue.Get(out StoreSlots, "storeSlots");
            }

            

        }
    }
}
