/*
 * Builds one task from a parsed JSON map: id, title and description with literal backslash-n
 * turned into newlines, and a training flag. Targets is built by passing each element of the
 * targets array, cast to a string-keyed map, to the Target constructor along with the same
 * Storage.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class UserTask : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly string Description;
        public List<Target> Targets;
        public readonly bool Training;

        public UserTask(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", Id);
            Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
            Description = values.GetString("description", string.Empty).Replace("\\n", "\n");
            Targets = InitArrayTargets(storage, JsonUtils.GetList<object>(data, "targets"));
            values.Get(out Training, "training", Training);
        }

        private List<Target> InitArrayTargets(Storage storage, List<object> data)
        {
            var rec = new List<Target>();
            foreach (var elem in data)
                rec.Add(new Target(storage, elem as Dictionary<string, object>));
            return rec;
        }
    }
}
