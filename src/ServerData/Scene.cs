/*
 * Holds one scene's id and text fields read from a dictionary. Each string is read with GetString,
 * and every two-character sequence of backslash and n becomes a real newline, so escaped line
 * breaks in the data display as line breaks.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;


namespace ServerData
{
    public class Scene : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly string Title;
        public readonly string Name;
        public readonly string Info;
        public readonly string MusicPrefabPath;
        public readonly string Picture;

        public Scene(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var A = new GetValues(null, data);
            A.Get(out Id, "id");
            Title = A.GetString("title").Replace("\\n", "\n");
            Name = A.GetString("name").Replace("\\n", "\n");
            Info = A.GetString("info").Replace("\\n", "\n");
            MusicPrefabPath = A.GetString("musicPrefabPath").Replace("\\n", "\n");
            Picture = A.GetString("picture").Replace("\\n", "\n");
        }
    }
}
