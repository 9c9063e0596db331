/*
 * Builds a quest settings record from a parsed key-value dictionary. The constructor reads an id
 * and a task id, then turns the "slots" list into SlotsItem objects, each holding a list of
 * integer group values. Only the task's id is stored, and the Task property resolves it through
 * the shared Storage when read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class QuestsSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        private readonly int _Task;
        public List<SlotsItem> Slots;

        /// <summary>
        /// Looks the task up in Storage.UserTasks by the stored id on every read, so Storage must
        /// hold its user tasks by the time this property is used.
        /// </summary>
        public UserTask Task { get { return GetFrom(Storage.UserTasks, _Task, "Task"); } }

        #region ParserCtor
        public QuestsSettings(Storage storage, Dictionary<string,object> data)
        {
            this.Storage = storage;
            var values = new GetValues(null, data);

            values.Get(out this.Id, "id", 0);
            values.Get(out this._Task, "task", 0);
            this.Slots = InitArraySlots(storage, data.GetList<System.Object>("slots"));
        }

        private List<SlotsItem> InitArraySlots(Storage storage, List<System.Object> data)
        {
            List<SlotsItem> list = new List<SlotsItem>();
            foreach(var item in data)
            {
                // An element that is not a dictionary becomes null through the as cast and is
                // passed to SlotsItem as null.
                list.Add(new SlotsItem(storage, item as Dictionary<string,object>));
            }
            return list;
        }
        
        public class SlotsItem : ContentEntity
        {
            public Storage Storage;

            public List<int> Groups;

            #region ParserCtor
            public SlotsItem(Storage storage, Dictionary<string,object> data)
            {
                this.Storage = storage;
                var values = new GetValues(null, data);

                this.Groups = InitArrayGroups(storage, data.GetList<System.Object>("groups"));
            }

            private List<int> InitArrayGroups(Storage storage, List<System.Object> data)
            {
                List<int> list = new List<int>();
                foreach(var item in data)
                {
                    // Each element is converted with CastToInt, and the resulting list keeps the
                    // source order.
                    list.Add(item.CastToInt());
                }
                return list;
            }

            #endregion
        }
        #endregion
    }
}
