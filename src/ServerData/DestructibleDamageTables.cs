/*
 * Holds a named damage table of level ranges, each with a damage value, read from the table JSON
 * array. Rows are kept as TableItem objects in array order, with no sorting and no checks on their
 * ranges. Nothing here picks a row for a given level.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class DestructibleDamageTables : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Title;
        public System.Collections.Generic.List<TableItem> Table;

        public DestructibleDamageTables(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Title = getValue.GetString("title").Replace("\\n", "\n");
            Table = InitArrayTable(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "table"));
        }

        

        /// <summary>
        /// Creates one TableItem per element, in array order, and an empty array gives an empty
        /// table.
        /// </summary>
        private System.Collections.Generic.List<TableItem> InitArrayTable(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<TableItem>();
            foreach (var item in data) result.Add(new TableItem(storage, item as System.Collections.Generic.Dictionary<string, object>));
            return result;
        }
        

        public class TableItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// A row such as levelMin 1, levelMax 10, damage 50 is stored as three plain integers,
            /// and the bounds are not interpreted in this class.
            /// </summary>
            public readonly Int32 LevelMin;
            public readonly Int32 LevelMax;
            public readonly Int32 Damage;

            public TableItem(
                Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
            {
                Storage = storage;
                var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

                getValue.Get(out LevelMin, "levelMin");
                getValue.Get(out LevelMax, "levelMax");
                getValue.Get(out Damage, "damage");
            }

            

        }
    }
}
