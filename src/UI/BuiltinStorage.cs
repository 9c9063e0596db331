using System.Collections.Generic;
using Assets.Scripts.Common;

namespace UI
{
    /// <summary>
    /// Storage tables shipped inside the client, for use before the server storage is loaded.
    /// A template is a Resources text "BuiltinStorage/name" (or "BuiltinStorage/name_lang") in the
    /// storage file form, with the table under a key equal to its name.
    /// </summary>
    public static class BuiltinStorage
    {
        private const string RESOURCES_FOLDER = "BuiltinStorage/";

        /// <summary>
        /// A missing template gives an empty table.
        /// </summary>
        public static Dictionary<string, object> LoadTemplate(string name, string language = null)
        {
            var path = RESOURCES_FOLDER + (string.IsNullOrEmpty(language) ? name : name + "_" + language);
            var text = Utils.LoadTextFromResources(path);
            if (text == null)
            {
                return new Dictionary<string, object>();
            }

            var root = (Dictionary<string, object>) MiniJSON.Json.Deserialize(text);
            return JsonUtils.JsonGetAlways(name, root, new Dictionary<string, object>());
        }
    }
}
