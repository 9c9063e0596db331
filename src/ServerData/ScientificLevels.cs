/*
 * Holds one scientific level: its id, level number, experience value and a list of technology ids,
 * each converted to int with JsonUtils.CastToInt.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class ScientificLevels : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly int Level;
        public readonly int Exp;
        public List<int> Technologies;

        public ScientificLevels(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var A = new GetValues(null, data);
            A.Get(out Id, "id");
            A.Get(out Level, "level");
            A.Get(out Exp, "exp");
            Technologies = InitArrayTechnologies(storage, data.GetList<object>("technologies"));
        }


        /// <summary>
        /// Keeps the source order, so the result lines up entry for entry with the source list; an
        /// empty source gives an empty list.
        /// </summary>
        private List<int> InitArrayTechnologies(Storage storage, List<object> data)
        {
            var res = new List<int>();
            foreach (var d in data)
            {
                res.Add(JsonUtils.CastToInt(d));
            }

            return res;
        }
    }
}
