/*
 * Parses recommendation settings: an id plus three ordered lists for equipment, consumables and
 * globe widget points, whose entries each carry one enum type. The constructor passes each named
 * list from the input dictionary to a matching InitArray helper, which wraps every element in its
 * item class. Each item constructor reads its "type" key through ParseEnum. The helpers append in
 * input order, and an item holds nothing but its type, so priority is carried by list position
 * alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class RecommendSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public List<EquipmentPriorityItem> EquipmentPriority;
        public List<ConsumablesPriorityItem> ConsumablesPriority;
        public List<GlobeWidgetPointsPriorityItem> GlobeWidgetPointsPriority;

        #region ParserCtor
        public RecommendSettings(Storage storage, Dictionary<string,object> data)
        {
            this.Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out this.Id, "id", 0);
            // The three lists are built independently, and their helpers differ only in the item
            // class they construct.
            this.EquipmentPriority = InitArrayEquipmentPriority(storage, data.GetList<System.Object>("equipmentPriority"));
            this.ConsumablesPriority = InitArrayConsumablesPriority(storage, data.GetList<System.Object>("consumablesPriority"));
            this.GlobeWidgetPointsPriority = InitArrayGlobeWidgetPointsPriority(storage, data.GetList<System.Object>("globeWidgetPointsPriority"));
        }

        private List<EquipmentPriorityItem> InitArrayEquipmentPriority(Storage storage, List<System.Object> data)
        {
            List<EquipmentPriorityItem> list = new List<EquipmentPriorityItem>();
            // Appends in source order; an element that is not a dictionary reaches the item
            // constructor as null through the as cast.
            foreach(var item in data)
            {
                list.Add(new EquipmentPriorityItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }

        private List<ConsumablesPriorityItem> InitArrayConsumablesPriority(Storage storage, List<System.Object> data)
        {
            List<ConsumablesPriorityItem> list = new List<ConsumablesPriorityItem>();
            foreach(var item in data)
            {
                list.Add(new ConsumablesPriorityItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }

        private List<GlobeWidgetPointsPriorityItem> InitArrayGlobeWidgetPointsPriority(Storage storage, List<System.Object> data)
        {
            List<GlobeWidgetPointsPriorityItem> list = new List<GlobeWidgetPointsPriorityItem>();
            foreach(var item in data)
            {
                list.Add(new GlobeWidgetPointsPriorityItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }
        
        /// <summary>
        /// One entry of the equipment priority list; it holds only its type.
        /// </summary>
        public class EquipmentPriorityItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// None is declared first, so it is the enum's zero value, and it is also the fallback
            /// given to ParseEnum below.
            /// </summary>
            public enum TypesE { None, weapon1, weapon2, armor, companion }
            public readonly TypesE Type;

            #region ParserCtor
            public EquipmentPriorityItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                this.Type = data.ParseEnum("type", TypesE.None);
            }
            #endregion
        }
        
        public class ConsumablesPriorityItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// Follows the same pattern as EquipmentPriorityItem.TypesE: None is the zero value and
            /// the ParseEnum fallback.
            /// </summary>
            public enum TypesE { None, medicine, grenade }
            public readonly TypesE Type;

            #region ParserCtor
            public ConsumablesPriorityItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                this.Type = data.ParseEnum("type", TypesE.None);
            }
            #endregion
        }
        
        public class GlobeWidgetPointsPriorityItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// None again doubles as the zero value and the parse fallback, and the other four
            /// names are the point kinds an entry can carry.
            /// </summary>
            public enum TypesE { None, terror, mine, pvp, stash }
            public readonly TypesE Type;

            #region ParserCtor
            public GlobeWidgetPointsPriorityItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                this.Type = data.ParseEnum("type", TypesE.None);
            }
            #endregion
        }
        #endregion
    }
}
