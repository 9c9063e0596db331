/*
 * Holds a mine definition: its money type, its globe sector and the capacity added by each level.
 * Type is looked up by code and cached, while Sector resolves through Storage on each read.
 * GetTotalCapacity sums the level increments up to a given depth.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public class Mines : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        private readonly int _Type;
        private MoneyType _TypeObj;

        public List<LevelsItem> Levels;

        private readonly int _Sector;

        public Mines(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            getValues.Get(out _Type,           "type",             0);
            Levels = InitArrayLevels(storage, JsonUtils.GetList<object>(data, "levels"));
            getValues.Get(out _Sector,         "sector",           0);
        }

        public MoneyType Type
        {
            // Cached after the first non-null lookup by money type code; a null result is searched
            // again on the next read.
            get { return _TypeObj ?? (_TypeObj = Utils.FindValue(this.Storage.MoneyTypes, item => item.Code == _Type)); }
        }

        public GlobeSectors Sector
        {
            get { return this.GetFrom(this.Storage.GlobeSectors, _Sector, "Sector"); }
        }

        



        private List<LevelsItem> InitArrayLevels(Storage storage, List<object> data)
        {
            var list = new List<LevelsItem>();

            foreach(var o in data)
            {
                list.Add(new LevelsItem(storage, o as Dictionary<string, object>));
            }

            return list;
        }

       

        public class LevelsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int AddValue;

            public LevelsItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                var getValues = new JsonUtils.GetValues(null, data);

                getValues.Get( out AddValue,          "addValue",         0);
            }
        }

        /// <summary>
        /// Sums AddValue over the first depthLevel entries, so increments of 100, 50 and 25 give
        /// 150 at depth 2. A depth of 0 or below gives 0. A depth above Levels.Count throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public int GetTotalCapacity(int depthLevel)
        {
            int totalCapacity = 0;
            for (int index = 0; index < depthLevel; index++)
            {
                totalCapacity += Levels[index].AddValue;
            }
            return totalCapacity;
        }
    }
}
