/*
 * Parses resource settings holding an id and three lists of built-in content references: PvP
 * fights, terrors and missions. The constructor hands each named list to its InitArray helper,
 * which creates one item per element in source order. Each item keeps only an integer id and
 * resolves the referenced object through Storage when its property is read. These settings can
 * therefore be parsed before the fights, terrors and missions exist, as long as Storage holds them
 * by the time the properties are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class ResourceSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public List<BultInPvpItem> BultInPvp;
        public List<BultInTerrorsItem> BultInTerrors;
        public List<BuiltInMissionsItem> BuiltInMissions;

        #region ParserCtor
        public ResourceSettings(Storage storage, Dictionary<string,object> data)
        {
            this.Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out this.Id, "id", 0);
            // The keys "bultInPvp" and "bultInTerrors" are read exactly as spelled here, so the
            // input data must use the same spelling.
            this.BultInPvp = InitArrayBultInPvp(storage, data.GetList<System.Object>("bultInPvp"));
            this.BultInTerrors = InitArrayBultInTerrors(storage, data.GetList<System.Object>("bultInTerrors"));
            this.BuiltInMissions = InitArrayBuiltInMissions(storage, data.GetList<System.Object>("builtInMissions"));
        }

        private List<BultInPvpItem> InitArrayBultInPvp(Storage storage, List<System.Object> data)
        {
            List<BultInPvpItem> list = new List<BultInPvpItem>();
            foreach(var item in data)
            {
                // An element that is not a dictionary becomes null through the as cast before it
                // reaches the item constructor.
                list.Add(new BultInPvpItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }

        private List<BultInTerrorsItem> InitArrayBultInTerrors(Storage storage, List<System.Object> data)
        {
            List<BultInTerrorsItem> list = new List<BultInTerrorsItem>();
            foreach(var item in data)
            {
                list.Add(new BultInTerrorsItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }

        private List<BuiltInMissionsItem> InitArrayBuiltInMissions(Storage storage, List<System.Object> data)
        {
            List<BuiltInMissionsItem> list = new List<BuiltInMissionsItem>();
            foreach(var item in data)
            {
                list.Add(new BuiltInMissionsItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }
        
        public class BultInPvpItem : ContentEntity
        {
            public Storage Storage;

            private readonly int _PvpFight;

            /// <summary>
            /// Calls GetFrom with Storage.PvpFights and the stored id on each read; nothing is
            /// cached in this item.
            /// </summary>
            public PvpFight PvpFight { get { return GetFrom(Storage.PvpFights, _PvpFight, "PvpFight"); } }

            #region ParserCtor
            public BultInPvpItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                values.Get(out this._PvpFight, "pvpFight", 0);
            }
            #endregion
        }
        
        public class BultInTerrorsItem : ContentEntity
        {
            public Storage Storage;

            private readonly int _Terror;

            /// <summary>
            /// Does the same lookup against Storage.Terrors, repeated on every access.
            /// </summary>
            public Terror Terror { get { return GetFrom(Storage.Terrors, _Terror, "Terror"); } }

            #region ParserCtor
            public BultInTerrorsItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                values.Get(out this._Terror, "terror", 0);
            }
            #endregion
        }
        
        public class BuiltInMissionsItem : ContentEntity
        {
            public Storage Storage;

            private readonly int _Mission;

            /// <summary>
            /// Resolved from Storage.Missions by _Mission each time the property is read.
            /// </summary>
            public Mission Mission { get { return GetFrom(Storage.Missions, _Mission, "Mission"); } }

            #region ParserCtor
            public BuiltInMissionsItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                values.Get(out this._Mission, "mission", 0);
            }
            #endregion
        }
        #endregion
    }
}
