/*
 * Turns a directory of JSON template descriptions into C# source: one class file per template,
 * plus a Storage.cs that holds and parses all of them. ProcessDirectory must run first. It loads
 * the key=value words and settings files into _words and _settings, then parses each JSON file
 * into a TemplateEntry, kept in _templates or, for names in the custom setting, in
 * _templatesJBCustom. Generate then builds every class text, branching on each param's data type,
 * and writes files only after all classes are built. That way deferred fragments and ---N
 * placeholders resolve against finished types. Cyrillic left in enum names cancels all writing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Assets.Scripts.Common;

namespace Assets.Scripts.ServerData
{
    /// <summary>
    /// Instances are stateful, and every settings helper reads _settings. A helper called before
    /// ProcessDirectory therefore sees no settings and returns whatever that helper gives for a
    /// missing key, such as false, null or the camel-cased name.
    /// </summary>
    public class ServerDataGenerator
    {
        /// <summary>
        /// ProcessDirectory skips both names when it walks the directory, so these key=value files
        /// never reach the JSON parser.
        /// </summary>
        const string WordsFileName = "__words__.txt";
        const string SettingsFileName = "__settings__.txt";

        /// <summary>
        /// Emitted as is into Storage.cs. The generated JsonGetTable copies the named sub-table of
        /// a file's JSON and drops each entry whose value yields a dictionary that fails
        /// IsValidVersion. Entries for which JsonTryGet gives no dictionary are kept. When the
        /// table itself is absent, the result is an empty dictionary.
        /// </summary>
        const string JsonGetTableText = 
@"Dictionary<string, object> JsonGetTable(string name, Dictionary<string, object> hashtable) 
{
    Dictionary<string, object> r = new Dictionary<string, object>();
    var t = JsonUtils.JsonGetHashtableNT(name, hashtable);
    if(t != null ){
        foreach (var c in t) {
            var hash = JsonUtils.JsonTryGet<Dictionary<string, object>>(c.Key, t, null);
            if (hash != null && !IsValidVersion(hash))
                continue;
            r.Add(c.Key, c.Value);
        }
    }
    return r;
}";

        /// <summary>
        /// Text of the generated per-type Parse method, where {0} is the generated type name. With
        /// replace true, entries collect in a temporary map, and result is cleared and refilled
        /// only after the loop, so a throwing constructor leaves the old entries in place. With
        /// replace false, entries go straight into result, where a repeated id makes Dictionary.Add
        /// throw.
        /// </summary>
        const string ParseAllText =
@"void Parse{0}(Dictionary<string, object> hashtable, Dictionary<int, {0}> result, bool replace)
{{
    var temp = new Dictionary<int, {0}>();
    var addTo = replace ? temp : result;
    foreach (var key in hashtable.Keys)
    {{
        var dict = (Dictionary<string, object>) hashtable[key];
        if(StorageBase.IsValidVersionFilter(dict))
        {{
            var i = JsonUtils.JsonGetInt(_idText, dict);
            var t = new {0} (i, this, (Dictionary<string, object>)hashtable[key] );
            addTo.Add(i, t);
        }}
    }}
    if(replace) {{
        result.Clear();
        foreach(var c in addTo)
            result.Add(c.Key, c.Value);
    }}
}}";

        /// <summary>
        /// Same as ParseAllText, except each built object is kept only when the generated storage's
        /// IsAdd accepts it. GenerateStorage picks this text for templates named in the filter
        /// setting.
        /// </summary>
        const string ParseAllTextWithFilter =
@"void Parse{0}(Dictionary<string, object> hashtable, Dictionary<int, {0}> result, bool replace)
{{
    var temp = new Dictionary<int, {0}>();
    var addTo = replace ? temp : result;
    foreach (var key in hashtable.Keys)
    {{
        var dict = (Dictionary<string, object>) hashtable[key];
        if(StorageBase.IsValidVersionFilter(dict))
        {{
            var i = JsonUtils.JsonGetInt(_idText, dict);
            var t = new {0} (i, this, (Dictionary<string, object>)hashtable[key] );
            if(IsAdd(t))
            {{
                addTo.Add(i, t);
            }}
        }}
    }}
    if(replace) {{
        result.Clear();
        foreach(var c in addTo)
            result.Add(c.Key, c.Value);
    }}
}}";

        /// <summary>
        /// Parse method for a settings template. {0} is the type name and {1} the variable name.
        /// The whole table becomes the single object held in the _{1} field instead of an id-keyed
        /// dictionary.
        /// </summary>
        const string ParseAllSettingsText =
@"void Parse{0}(Dictionary<string, object> hashtable)
{{
    _{1} = new {0} (this, hashtable );
}}";

        /// <summary>
        /// A template's class path is added when the class is planned, which is before Generate's
        /// Cyrillic check decides whether anything is written. Storage.cs is added only when it is
        /// actually written.
        /// </summary>
        public List<string> GeneratedFilesList = new List<string>();

        /// <summary>
        /// The Cyrillic alphabet in upper and lower case. IsRus reports a name as Cyrillic when any
        /// of its characters appears here.
        /// </summary>
        const string rusLetters = "ЙЦУКЕНГШЩЗХЪФЫВАПРОЛДЖЭЯЧСМИТЬБЮЁйцукенгшщзхъфывапролджэячсмитьбюё";
        /// <summary>
        /// Set by CheckedWord when an enum or flag member name still contains Cyrillic. Generate
        /// then stops before writing any file.
        /// </summary>
        bool HasRusWords = false;

        /// <summary>
        /// Maps a placeholder number to a function producing the text for it. It is used for link
        /// field types that are unknown until the linked template's params have been typed.
        /// ApplyReplacers calls the functions when a class file is written.
        /// </summary>
        Dictionary<int, Func<string>> _replacers = new Dictionary<int, Func<string>>();
        /// <summary>
        /// Starts at 1 and grows by one per placeholder, giving tags ---1, ---2 and so on.
        /// </summary>
        int _replaceCounter = 1;

        /// <summary>
        /// Generate runs these after every class text is built and before any class file is
        /// written, emptying the list as it does.
        /// </summary>
        readonly List<Action> _actions = new List<Action>();
        /// <summary>
        /// Regular templates keyed by the numeric id from each file's template section. Link,
        /// object and index params find their target here through the link_id value in their admin
        /// data.
        /// </summary>
        readonly Dictionary<int, TemplateEntry> _templates = new Dictionary<int, TemplateEntry>();
        /// <summary>
        /// Templates from files named in the custom setting. They all share id -11, so they sit in
        /// a list rather than the id map. Their classes go into the Customs namespace and get no
        /// member in Storage.
        /// </summary>
        readonly List<TemplateEntry> _templatesJBCustom = new List<TemplateEntry>();
        /// <summary>
        /// Translation table from source words to enum member names, read from __words__.txt and
        /// consulted by GetWord.
        /// </summary>
        readonly Dictionary<string, string> _words = new Dictionary<string, string>();
        /// <summary>
        /// Key=value pairs from __settings__.txt. Most values are comma-separated lists of labels
        /// or of label:value pairs.
        /// </summary>
        readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        /// <summary>
        /// Lazily built copy of the not_include_in_storage list; null means it has not been read
        /// yet.
        /// </summary>
        List<string> _settingsNotInclude = null;

        /// <summary>
        /// Read through the Dictionary indexer, so a settings file without DefaultNamespace throws
        /// KeyNotFoundException the first time a class or Storage.cs is generated.
        /// </summary>
        string DefaultNamespace { get { return _settings["DefaultNamespace"]; } }

        public ServerDataGenerator()
        {
        }

        /// <summary>
        /// Resets words, settings, regular templates, pending actions, the Cyrillic flag and the
        /// inclusion cache before another directory is read. _templatesJBCustom, _replacers,
        /// _replaceCounter and GeneratedFilesList keep their contents.
        /// </summary>
        public void Clear()
        {
            HasRusWords = false;
            _settingsNotInclude = null;
            _actions.Clear();
            _templates.Clear();
            _words.Clear();
            _settings.Clear();
        }

        public void ProcessDirectory(string dirPath)
        {
            // Settings are read before any JSON file, because ProcessText checks the custom
            // setting for every file name and the swap below does not depend on them.
            ReadWords(dirPath, WordsFileName, _words);
            ReadWords(dirPath, SettingsFileName, _settings);

            // GetFiles returns full paths. The moneyTypes path is built from the directory part of
            // the first entry so that it compares equal to the matching entry in the array.
            var files = System.IO.Directory.GetFiles(dirPath);
            // выставляем moneyTypes на  первое место (первым читаем этот файл), так как на него могут делать ссылку другие файлы
            var moneyTypesFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(files[0]), "moneyTypes.txt");
            var moneyTypesIndex = Utils.IndexOf(files, moneyTypesFile);
            // Example: with files [a, b, moneyTypes], index 2 receives a and index 0 receives
            // moneyTypes, giving [moneyTypes, b, a]. The swap needs moneyTypes.txt to be among the
            // files.
            files[moneyTypesIndex] = files[0];
            files[0] = moneyTypesFile;
            foreach (var f in files)
            {
                var name = System.IO.Path.GetFileName(f);
                // Unity places a .meta file beside each asset. Those files and the two key=value
                // files are not template JSON, so they are skipped.
                if (System.IO.Path.GetExtension(name) == ".meta")
                    continue;
                if (name == WordsFileName || name == SettingsFileName)
                    continue;
                // The name without extension is what the custom setting is matched against. For
                // regular files, the label inside the JSON is used afterwards.
                ProcessText(System.IO.Path.GetFileNameWithoutExtension(f), System.IO.File.ReadAllText(f));
            }
        }

        /// <summary>
        /// Works in two phases. Every template's class text is built first, and the returned writer
        /// actions run only afterwards. Placeholders and deferred fragments that read other
        /// templates' types therefore see finished values.
        /// </summary>
        public void Generate(string path)
        {
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            var genBefore = new List<Action>();
            // Regular and custom templates are built alike here; only regular ones later get a
            // member in Storage.
            foreach (var t in _templates.Values)
                genBefore.Add(Generate(path, t, false));
            foreach (var t in _templatesJBCustom)
                genBefore.Add(Generate(path, t, false));

            // Any untranslated Cyrillic name found while building ends the run here. No class file
            // and no Storage.cs is written, and CheckedWord has already printed each word that
            // needs an entry in __words__.txt.
            if (HasRusWords)
                return;

            // Copied and cleared first, so actions run here cannot run again on a later call.
            var genActions = new List<Action>(_actions);
            _actions.Clear();
            foreach (var a in genActions)
                a();

            foreach (var a in genBefore)
            {
                if (a != null)
                    a();
            }

            // Storage.cs is written last, after every class file.
            GenerateStorage(path);
        }

        void ProcessText(string fileName, string text)
        {
            // A parse or cast failure is rethrown wrapped in an exception that carries the file
            // name, so the message points at the broken file.
            try
            {
                // The cast requires the top-level JSON value to be an object; MiniJSON
                // deserializes JSON objects as Dictionary<string, object>.
                var jsonDict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(text);

                // A custom file has no template or params sections: the whole JSON is a builder
                // description. It is turned into class text immediately through GenerateJdBuilder,
                // using one data param. Lookups into _templates during that call see only
                // templates parsed from earlier files.
                if (IsCustom(fileName))
                {
                    var template = new TemplateEntry(this)
                    {
                        Id = -11,
                        Label = fileName,
                        Title = TemplateTypeName(fileName),
                        IsCustom = true,
                        IsJBTemplate = true,
                    };
                    var param = new Entry()
                    {
                        VariableTypeName = "object",
                        AdminLabel = "data",
                        IsCustom = true,
                    };
                    GenerateJdBuilder(template, param, jsonDict);
                    _templatesJBCustom.Add(template);
                    return;
                }

                var jsonTemplate = JsonUtils.JsonGetHashtable("template", jsonDict);
                // A file without a params section is skipped silently, even if it has a template
                // section.
                if (!jsonDict.ContainsKey("params"))
                    return;

                var jsonParams = JsonUtils.JsonGetHashtable("params", jsonDict);

                // Id, label and title come from the template section. Params are only recorded
                // here; their C# types are decided during Generate.
                var templateEntry = new TemplateEntry(this)
                {
                    Id = JsonUtils.JsonGetInt("id", jsonTemplate),
                    Label = JsonUtils.JsonGet<string>("label", jsonTemplate),
                    Title = JsonUtils.JsonGet<string>("title", jsonTemplate),
                };
                ParseParams(templateEntry, jsonParams);
                UnityEngine.Debug.Log("ADD template " + templateEntry.Id + " " + templateEntry.Label);
                // The label doubles as the file name checked against the partial, filter,
                // updateInPlace and not_include_in_storage settings, and used in Storage's
                // AddFileText dispatch.
                templateEntry.FileName = templateEntry.Label;
                Invs.Inv(!_templates.ContainsKey(templateEntry.Id), "!_templates.ContainsKey(template.Id)", templateEntry.Id);
                // Dictionary.Add throws if two files declare the same template id.
                _templates.Add(templateEntry.Id, templateEntry);
            }
            catch (Exception e)
            {
                throw new Exception("ProcessText failed " + fileName, e);
            }
        }

        /// <summary>
        /// Value of the customNew setting for this template's label, or null. GenerateObject uses
        /// it in place of "new TypeName". Example: customNew=item:Factory.Make makes the generated
        /// code call Factory.Make (storage, objHash).
        /// </summary>
        internal string GetCustomNew(TemplateEntry template)
        {
            return FromSettingsSingle("customNew", template.Label);
        }

        /// <summary>
        /// Renames a builder struct class through replaceJBClassName entries of the form
        /// name:NewName. Example: replaceJBClassName=reward:Prize turns reward into Prize, and a
        /// name without an entry comes back unchanged. Entries are compared untrimmed, so a space
        /// after a comma prevents a match.
        /// </summary>
        internal string GetJBClassName(string className)
        {
            string toReplaceWith = string.Empty;
            if (_settings.TryGetValue("replaceJBClassName", out toReplaceWith))
            {
                var subs = toReplaceWith.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var find = className + ":";
                var fff = Utils.Find(subs, x => x.StartsWith(find));
                if (fff != null)
                    return fff.Substring(find.Length);
            }
            return className;
        }

        /// <summary>
        /// True when the template's label is in the comma-separated settings list. Such templates
        /// are held in Storage as one object rather than a dictionary keyed by id, and their
        /// member-wise constructor gets no id.
        /// </summary>
        internal bool IsSettings(TemplateEntry template)
        {
            var settings = string.Empty;
            if (!_settings.TryGetValue("settings", out settings))
                return false;
            foreach (var s in settings.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (s.Trim() == template.Label)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whole-item match after trimming, so substrings do not count. With partial=item,
        /// shop_item, the name shop is not found.
        /// </summary>
        bool IsExistInSettings(string findWhat, string settingName)
        {
            string csvList = string.Empty;
            if (!_settings.TryGetValue(settingName, out csvList))
                return false;
            var subs = csvList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var ff = Utils.Find(subs, x => x.Trim() == findWhat);
            return ff != null;
        }

        /// <summary>
        /// Takes the raw file name, because ProcessText calls it before any TemplateEntry exists.
        /// </summary>
        bool IsCustom(string fileName)
        {
            return IsExistInSettings(fileName, "custom");
        }

        /// <summary>
        /// Matches on FileName, which ProcessText sets to the template label. A partial template
        /// gets the partial modifier so hand-written code can extend the class.
        /// </summary>
        bool IsPartial(TemplateEntry template)
        {
            return IsExistInSettings(template.FileName, "partial");
        }

        bool IsUpdateInPlace(TemplateEntry template)
        {
            return IsExistInSettings(template.FileName, "updateInPlace");
        }

        bool IsHasFilter(TemplateEntry template)
        {
            return IsExistInSettings(template.FileName, "filter");
        }

        /// <summary>
        /// Lazily yields the text after "name:" for every matching entry, in settings order,
        /// skipping entries with nothing after the colon. Example:
        /// moveTypeToRoot=mission:Reward,mission:Goal yields Reward and then Goal for name mission.
        /// </summary>
        internal IEnumerable<string> FromSettingsEnum(string propName, string name)
        {
            string entries = string.Empty;
            if (_settings.TryGetValue(propName, out entries))
            {
                var pair = name + ":";
                foreach (var p in entries.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pp = p.Trim();
                    if (pp.StartsWith(pair) && pp.Length > pair.Length)
                        yield return pp.Substring(pair.Length);
                }
            }
        }

        /// <summary>
        /// Compared against the camel-cased trigger, so the moveTypeToRoot values list class names,
        /// not raw JSON keys.
        /// </summary>
        bool IsMoveTypeToRoot(TemplateEntry template, string className)
        {
            var firstOrDefault = System.Linq.Enumerable.FirstOrDefault(FromSettingsEnum("moveTypeToRoot", template.Label), (x) => x == className);
            return firstOrDefault != null;
        }

        /// <summary>
        /// Without the setting, every template is included; nothing is cached in that case, so the
        /// dictionary lookup repeats on each call.
        /// </summary>
        internal bool IsIncludeTemplateInStorage(TemplateEntry template)
        {
            if (_settingsNotInclude == null)
            {
                var str = string.Empty;
                if (!_settings.TryGetValue("not_include_in_storage", out str))
                    return true;
                var x = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                _settingsNotInclude = new List<string>(x.Length);
                foreach (var y in x)
                    _settingsNotInclude.Add(y.Trim());
            }

            return !_settingsNotInclude.Contains(template.FileName);
        }

        /// <summary>
        /// Writes Storage.cs, a partial class over StorageBase. It holds one member per included
        /// template, a Parse method per type, the AddFileText dispatcher, optional UpdateInPlace
        /// loaders and a ToString. Each loop applies the same inclusion test, so fields, parsers
        /// and dispatch branches stay in step.
        /// </summary>
        void GenerateStorage(string path)
        {
            var sb = new StringBuilder();
            sb.AppendLine("using System;").AppendLine();
            sb.AppendLine("using Assets.Scripts.Common;").AppendLine();
            sb.AppendLine("using Assets.Scripts.ServerData;").AppendLine();
            sb.AppendLine("using System.Collections.Generic;").AppendLine();
            sb.AppendLine("using System.Globalization;").AppendLine();

            sb.AppendLine("namespace " + DefaultNamespace + "{").AppendLine("public partial class Storage : global::Assets.Scripts.ServerData.StorageBase {");
            foreach (var t in _templates.Values)
            {
                if (!IsIncludeTemplateInStorage(t))
                    continue;
                sb.AppendLine();
                // A settings template gets a private field plus a read-only property; any other
                // template gets a public dictionary keyed by id.
                if (IsSettings(t))
                {
                    sb.AppendLine(Utils.F(@"{0} _{0} = null;", t.VarName));
                    sb.AppendLine(Utils.F(@"public {0} {0} {{ get{{ return _{0}; }} }}", t.VarName));
                }
                else
                {
                    sb.AppendLine(Utils.F(@"public readonly Dictionary<int,{0}> {1} = new Dictionary<int,{0}>();", t.TypeName, t.VarName));
                }
            }

            foreach (var t in _templates.Values)
            {
                if (!IsIncludeTemplateInStorage(t))
                    continue;
                // Parser choice follows the settings lists: settings first, then filter, otherwise
                // the plain parser.
                if (IsSettings(t))
                    sb.AppendLine().AppendLine(Utils.F(ParseAllSettingsText, t.TypeName, t.VarName));
                else if (IsHasFilter(t))
                    sb.AppendLine().AppendLine(Utils.F(ParseAllTextWithFilter, t.TypeName));
                else
                    sb.AppendLine().AppendLine(Utils.F(ParseAllText, t.TypeName));
            }

            sb.AppendLine();
            sb.AppendLine(JsonGetTableText).AppendLine();

            // The two-argument overload appends to the existing dictionaries, while the
            // three-argument one can replace a table wholesale.
            sb.AppendLine(@"public void AddFileText(string fileName, string fileText) { AddFileText(fileName, fileText, false); }");
            sb.AppendLine(@"public void AddFileText(string fileName, string fileText, bool replace) {");
            sb.AppendLine(@"    var fileHash = (Dictionary<string, object>)MiniJSON.Json.Deserialize(fileText);");
            // Each included template adds an if branch on the file name followed by "else ", so
            // the chain ends in "else {}". Example with files a and b: if (fileName == "a") {...}
            // else if (fileName == "b") {...} else {}; } closes the method.
            foreach (var t in _templates.Values)
            {
                if (!IsIncludeTemplateInStorage(t))
                    continue;
                if (IsSettings(t))
                {
                    sb.AppendLine(Utils.F(@"if (fileName == ""{0}"")
{{
 Parse{1}(JsonGetTable(""{0}"", fileHash));
}}", t.FileName, t.TypeName));
                }
                else
                {
                    // The dictionary member is passed to the matching Parse method, so each file
                    // name fills its own Storage member.
                    sb.AppendLine(Utils.F(@"if (fileName == ""{0}"")
{{
 Parse{2}(JsonGetTable(""{0}"", fileHash), {1}, replace);
}}", t.FileName, t.VarName, t.TypeName));
                }
                sb.Append(@"else ");
            }
            sb.AppendLine(@"{}; }");

            // Each template named in updateInPlace gets a method that downloads its file text and
            // re-parses it with replace set to true. The existing dictionary is swapped only after
            // the new data has parsed.
            var updateInPlaceTypes = _templates.Values.Where(x => IsUpdateInPlace(x)).ToList();
            if (updateInPlaceTypes.Count > 0)
            {
                foreach (var t in updateInPlaceTypes)
                {
                    sb.AppendLine("// generate UpdateInPlace for " + t.TypeName);
                    sb.AppendLine(Utils.F("string _updateInPlaceFilePath{0};", t.TypeName));
                    sb.AppendLine(Utils.F("public void UpdateInPlace{0}(UnityEngine.MonoBehaviour mono, Action onSuccess, Action<string> onError)", t.TypeName));
                    sb.AppendLine("{");
                    sb.AppendLine(Utils.F("Utils.LoadAdminBinaryTextFromInternet(mono, _updateInPlaceFilePath{0}, (fileText) =>", t.TypeName));
                    sb.AppendLine("{");
                    sb.AppendLine(Utils.F("AddFileText(\"{0}\", fileText, true);", t.FileName));
                    sb.AppendLine("onSuccess();");
                    sb.AppendLine("}, onError);");
                    sb.AppendLine("}");
                    sb.AppendLine("");
                }
                // InitBaseUrl is emitted only when some template uses updateInPlace. It keeps the
                // URL function and resolves each such template's file path once.
                sb.AppendLine("public void InitBaseUrl(System.Func<string,string> getTemplateFileUrl) {");

                sb.AppendLine("this.GetTemplateFileUrl = getTemplateFileUrl;");
                foreach (var t in updateInPlaceTypes)
                    sb.AppendLine(Utils.F("this._updateInPlaceFilePath{0} = this.GetTemplateFileUrl(\"{1}\");", t.TypeName, t.FileName));
                sb.AppendLine("}");
                sb.AppendLine("");
            }

            // The generated ToString writes one line per included member, using Utils.ToString on
            // the member's value.
            sb.AppendLine(@"public override string ToString() { var sb = new System.Text.StringBuilder(); ");
            foreach (var t in _templates.Values)
            {
                if (!IsIncludeTemplateInStorage(t))
                    continue;
                sb.AppendLine("sb.AppendLine(\"" + t.VarName + "=\" + Utils.ToString(" + t.VarName + "));");
            }
            sb.AppendLine(@" return sb.ToString(); }");

            sb.AppendLine("}").AppendLine("}");
            var outputFilePath = Utils.CombinePath(path, "Storage.cs");
            GeneratedFilesList.Add(outputFilePath);
            Utils.WriteAllText(outputFilePath, sb.ToString());
        }

        /// <summary>
        /// Each line is split on '=' with empty pieces dropped, and only lines giving exactly two
        /// pieces are used, so "a=b=c" and "key=" are ignored. Both sides are trimmed: " X = Y "
        /// gives key X and value Y. A missing file leaves dict untouched, and a repeated key makes
        /// Dictionary.Add throw.
        /// </summary>
        static void ReadWords(string path, string name, Dictionary<string, string> dict)
        {
            var f = System.IO.Path.Combine(path, name);
            if (!System.IO.File.Exists(f))
                return;

            foreach (var ln in System.IO.File.ReadAllLines(f))
            {
                var kv = ln.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (kv.Length != 2)
                    continue;
                var k = kv[0].Trim();
                var v = kv[1].Trim();
                if (Utils.IsNonEmpty(k) && Utils.IsNonEmpty(v))
                    dict.Add(k, v);
            }
        }

        /// <summary>
        /// True as soon as any character of s is one of the Cyrillic letters in rusLetters.
        /// </summary>
        static bool IsRus(string s)
        {
            return s.Any(c => rusLetters.Contains(c));
        }

        /// <summary>
        /// Makes an enum member identifier from a source word. A whole number gets an N prefix, so
        /// 5 becomes N5. A word listed in _words returns its translation. Any other word is split
        /// on underscores, and each part is passed through CamelName and joined, unless replace is
        /// false, in which case the word comes back unchanged. isValid is true for numbers and
        /// translations, and otherwise only when no Cyrillic letter remains.
        /// </summary>
        string GetWord(string s, out bool isValid, bool replace = true)
        {
            int n = 0;
            if (int.TryParse(s, out n))
            {
                isValid = true;
                return "N" + s;
            }
            var translated = s;
            if (_words.TryGetValue(s, out translated))
            {
                isValid = true;
                return translated;
            }
            isValid = !IsRus(s);
            if (replace)
            {
                var parts = s.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                var r = new StringBuilder();
                for (int i = 0; i < parts.Length; ++i)
                    r.Append(parts[i].CamelName());
                return r.ToString();
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Version bounds are left out of the generated fields, the member-wise constructor and
        /// ToString.
        /// </summary>
        bool IsIgnore(Entry entry)
        {
            return entry.AdminLabel == "minVersion" || entry.AdminLabel == "maxVersion";
        }

        /// <summary>
        /// Builds one template's class text into templateEntry.sb and returns an action that
        /// renders it, applies placeholder replacements and writes &lt;TypeName&gt;.cs. For a
        /// custom enum template, GenerateJdBuilder has already put the enum text in sb, so only the
        /// file name, taken from CustomEnumClassName, is decided here.
        /// </summary>
        Action Generate(string basePath, TemplateEntry templateEntry, bool inner)
        {
            var isServerDataEntry = templateEntry.IsServerDataEntry;

            var sb = templateEntry.sb;

            var uname = templateEntry.TypeName;

            if (templateEntry.IsCustomEnum)
            {
                uname = templateEntry.CustomEnumClassName;
            }
            else
            {
                // Custom templates sit one namespace deeper, in Customs; the extra brace is closed
                // near the end of the class.
                sb.AppendLine("namespace " + DefaultNamespace + (templateEntry.IsCustom ? "{ namespace Customs" : string.Empty)).AppendLine("{");
                sb.AppendLine("using System.Collections.Generic;").AppendLine("using Assets.Scripts.Common;").AppendLine("using System;").AppendLine().AppendLine();

                var partialPrefix = IsPartial(templateEntry) ? "partial " : string.Empty;

                if (isServerDataEntry)
                    sb.AppendLine(Utils.F("public {0} class ", partialPrefix) + uname).AppendLine(" : global::Assets.Scripts.ServerData.ServerDataEntry {")
                    .AppendLine();
                else
                    sb.AppendLine(Utils.F("public {0} class ", partialPrefix) + uname).AppendLine(" {")
                    .AppendLine();

                sb.AppendLine("public readonly ServerData.Storage Storage;").AppendLine();

                // Added as a function rather than text, so members GenerateJdBuilder later adds to
                // sbCustom still appear at this point of the class. The copy and JSON constructor
                // bodies below are attached the same way.
                sb.AddAction(() => templateEntry.sbCustom.ToString());

                if (templateEntry.IsHasMinMaxVersion)
                    sb.AppendLine("public override bool IsHasMinMaxVersions { get { return true; } }");

                // Copy constructor: Storage is copied here, and each field through the lines the
                // param generators add to sbCopyConstructor. ServerDataEntry subclasses also pass
                // the other object's Id to the base constructor.
                if(isServerDataEntry)
                    sb.AppendLine(Utils.F("public {0} ( {0} other ) : base(other.Id) {{", uname));
                else
                    sb.AppendLine(Utils.F("public {0} ( {0} other ) {{", uname));
                sb.AppendLine("    this.Storage = other.Storage;");
                sb.AddAction(() => templateEntry.sbCopyConstructor.ToString());
                sb.AppendLine("}");

                // JSON constructor, whose body is the sbConstructor lines. A custom type takes an
                // optional fieldName, so an enclosing class can point it at one field of its data.
                if (isServerDataEntry)
                    sb.AppendLine(Utils.F("public {0}(int id, ServerData.Storage storage, Dictionary<string, object> data) : base(id) {{", uname));
                else if (templateEntry.IsCustom)
                    sb.AppendLine(Utils.F("public {0}(ServerData.Storage storage, Dictionary<string, object> data, string fieldName = null) {{", uname));
                else
                    sb.AppendLine(Utils.F("public {0}(ServerData.Storage storage, Dictionary<string, object> data) {{", uname));
                sb.AppendLine("    this.Storage = storage;").AppendLine("    var g = new JsonUtils.GetValues(null, data);");
                sb.AddAction(() => templateEntry.sbConstructor.ToString());
                sb.AppendLine("}");

                // Each param is tried as a simple type first; otherwise its admin data type picks
                // a generator. The generators add the member to sb, a copy line to
                // sbCopyConstructor and a read line to sbConstructor. They also record the C# type
                // on the param for the member-wise constructor below.
                foreach (var p in templateEntry.Params)
                {
                    if (IsIgnore(p))
                        continue;
                    try
                    {
                        var generateNewLine = true;
                        if (GenerateSimple(templateEntry, p, p.AdminDataType, p.AdminLabel))
                        {
                        }
                        else if (p.AdminDataType == "link" || p.AdminDataType == "link_product" || p.AdminDataType == "elink")
                        {
                            GenerateLink(templateEntry, p, inner);
                        }
                        else if (p.AdminDataType == "select")
                        {
                            GenerateSelect(templateEntry, p);
                        }
                        else if (p.AdminDataType == "flags")
                        {
                            GenerateFlags(templateEntry, p);
                        }
                        else if (p.AdminDataType == "index")
                        {
                            GenerateIndex(templateEntry, p);
                        }
                        else if (p.AdminDataType == "object")
                        {
                            GenerateObject(templateEntry, p);
                        }
                        else if (p.AdminDataType == "jdbuilder")
                        {
                            GenerateJdBuilder(templateEntry, p);
                        }
                        else
                        {
                            // An unknown type is logged and produces no member, and no blank line
                            // is added for it.
                            generateNewLine = false;
                            Utils.Log("Unknown AdminDataType " + p.AdminDataType + " in " + p.AdminLabel + " of class " + templateEntry.Label);
                        }
                        if (generateNewLine)
                            sb.AppendLine();
                    }
                    catch
                    {
                        // Logs which param failed, then rethrows the original exception unchanged.
                        Utils.Log("Generate param error:" + p.AdminLabel + " in " + templateEntry.Label);
                        throw;
                    }
                }

                // The member-wise constructor takes an id only for regular templates that sit in
                // Storage as a dictionary. Settings, custom and builder-only templates get none.
                var _storageConstructorIncludeId = IsIncludeTemplateInStorage(templateEntry);
                if (_storageConstructorIncludeId && IsSettings(templateEntry))
                    _storageConstructorIncludeId = false;

                if (templateEntry.IsCustom || templateEntry.IsJBTemplate)
                    _storageConstructorIncludeId = false;

                if (_storageConstructorIncludeId)
                    sb.AppendLine(Utils.F("public {0}(ServerData.Storage storage, int id", uname));
                else
                    sb.AppendLine(Utils.F("public {0}(ServerData.Storage storage", uname));

                // Example with an id and params a:int, b:string: the emitted lines are "public
                // X(ServerData.Storage storage, int id", ", int a_", ", string b_", ") : base(id)
                // {". Without an id but with params, the first param still starts with ", ",
                // because of the count check.
                var prefix = _storageConstructorIncludeId ? ", " : string.Empty;
                if (templateEntry.Params.Count > 0)
                    prefix = ", ";

                foreach (var p in templateEntry.Params)
                {
                    if (IsIgnore(p))
                        continue;
                    sb.AppendLine(prefix + p.VariableTypeName + " " + p.AdminLabel + "_");
                    prefix = ", ";
                }

                if (_storageConstructorIncludeId)
                    sb.AppendLine(") : base(id) {");
                else
                    sb.AppendLine(") {");

                sb.AppendLine("this.Storage = storage;");
                // Each constructor argument is assigned to the member named by the param's
                // ToStringVariableName, skipping the same ignored params as the parameter list.
                foreach (var p in templateEntry.Params)
                {
                    if (IsIgnore(p))
                        continue;
                    sb.AppendLine("this." + p.ToStringVariableName + "=" + p.AdminLabel + "_;");
                }
                sb.AppendLine("}");

                // IsAllLinksValid is emitted only when some link or choice generator registered a
                // check for this template.
                GenIsAllLinksValid(sb, templateEntry.RefsValidators, false);

                sb.AppendLine("public override string ToString() {");
                var format = new StringBuilder();
                var args = new StringBuilder();
                int index = 0;
                // index counts only emitted params, so placeholders stay consecutive when ignored
                // params sit between them. Example: params a, minVersion, b give the format a={0},
                // b={1}, using each VariableName, with two Utils.ToString arguments. With nothing
                // emitted, the call is string.Format("").
                for (int i = 0; i < templateEntry.Params.Count; ++i)
                {
                    var p = templateEntry.Params[i];
                    if (IsIgnore(p))
                        continue;
                    if (index != 0)
                    {
                        format.Append(", ");
                        args.Append(", ");
                    }
                    format.Append(p.VariableName + "={" + index + "}");
                    args.Append(Utils.F("Utils.ToString({0})", p.ToStringVariableName));
                    ++index;
                }
                var argsp = args.ToString();
                sb.AppendLine(Utils.F("return string.Format(\"{0}\"{1});", format, string.IsNullOrEmpty(argsp) ? string.Empty : "," + argsp));
                sb.AppendLine("}");

                // Closes the extra Customs namespace opened at the start of the class.
                if (templateEntry.IsCustom)
                {
                    sb.AppendLine("}");
                }
                sb.AppendLine("}").AppendLine("}");
            }

            // The path is recorded now, before the file is written and before the Cyrillic check
            // in Generate.
            string outputFilePath = Utils.CombinePath(basePath, uname + ".cs");
            GeneratedFilesList.Add(outputFilePath);


            // Deferred writer. Rendering sb runs the registered functions, and then the ---N
            // placeholders are replaced, so both read state that later templates filled in.
            return () =>
            {
                var text = sb.ToString();
                text = ApplyReplacers(text);
                Utils.WriteAllText(outputFilePath, text);
            };
        }

        /// <summary>
        /// Emits nothing for an empty list, so a type without links or choices has no
        /// IsAllLinksValid method.
        /// </summary>
        static void GenIsAllLinksValid(StringBuilderWithActions sb, List<string> list, bool isInterface)
        {
            if (list.Count > 0)
            {
                sb.AppendLine("public bool IsAllLinksValid(){");
                foreach (var s in list)
                    sb.AppendLine(s);
                sb.AppendLine("return true; }");
            }
        }

        /// <summary>
        /// Literal default handed to the generated getters. Any type other than string, int, float
        /// and bool gives an empty string.
        /// </summary>
        string GetTypeDefaultValue(string dataType)
        {
            if (dataType == "string")
                return "string.Empty";
            else if (dataType == "int")
                return "0";
            else if (dataType == "float")
                return "0.0f";
            else if (dataType == "bool")
                return "false";
            return string.Empty;
        }

        /// <summary>
        /// Handles duration, integer, time and the SimpleTypeName kinds, and returns false for
        /// anything else so Generate moves on to the other generators. It also sets the param's
        /// TypeName and VariableTypeName, which value_field links in other templates read later.
        /// </summary>
        bool GenerateSimple(TemplateEntry templateEntry, Entry param, string dataType, string name)
        {
            if (dataType == "duration")
            {
                var unitsText = JsonUtils.Get<string>(param.AdminData, "units");
                var unitsOutText = JsonUtils.Get<string>(param.AdminData, "units_out");
                // Unless units_out is on, the JSON holds a whole number of seconds: 90 becomes
                // TimeSpan.FromSeconds(90), with 0 as the fallback passed to JsonGetIntAlways.
                if (unitsOutText != "on")
                {
                    // duration always in seconds
                    var v = "TimeSpan";
                    param.TypeName = v;
                    param.VariableTypeName = v;
                    var nv = GenParam(name, v, templateEntry.sb);
                    templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", nv));
                    templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways(\"{1}\", data, 0));", nv, param.AdminLabel));
                }
                else
                {
                    Invs.Inv(unitsOutText == "on", "unitsOut == 'on'");
                    var v = "TimeSpan";
                    param.TypeName = v;
                    param.VariableTypeName = v;
                    var nv = GenParam(name, v, templateEntry.sb);
                    templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", nv));
                    templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out this.{0}, \"{1}\");", nv, param.AdminLabel));
                }
                return true;
            }
            else if (dataType == "integer")
            {
                param.TypeName = "int";
                param.VariableTypeName = "int";
                var n = VariableName(name);
                templateEntry.sb.AppendLine(Utils.F(@"public int {0} {{ get{{ return {0}_countable_helper__.Val; }} private set {{ {0}_countable_helper__.Val = value; }} }}", n));
                templateEntry.sb.AppendLine(Utils.F(@"readonly IntEx {0}_countable_helper__ = IntEx.Create();", n));
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0}_countable_helper__.Val = other.{0}_countable_helper__.Val;", n));
                templateEntry.sbConstructor.AppendLine(Utils.F("this.{0}_countable_helper__.Val = JsonUtils.JsonGetIntAlways(\"{1}\", data, 0);", n, param.AdminLabel));
                return true;
            }
            else if (dataType == "time")
            {
                var v = "DateTime";
                param.TypeName = v;
                param.VariableTypeName = v;
                var nv = GenParam(name, v, templateEntry.sb);
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", nv));
                templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out this.{0}, \"{1}\");", nv, param.AdminLabel));
                return true;
            }
            // string, text and picture map to string, float to float, and boolean to bool. Each is
            // read with a typed default, such as 0.0f for float.
            var typeName = SimpleTypeName(dataType);
            if (typeName == null)
                return false;
            param.TypeName = typeName;
            param.VariableTypeName = typeName;
            var variableName = GenParam(name, typeName, templateEntry.sb);
            templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", variableName));
            templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out this.{0}, \"{1}\", {2});", variableName, param.AdminLabel, GetTypeDefaultValue(typeName)));
            return true;
        }

        bool IsSimpleType(string type)
        {
            return SimpleTypeName(type) != null;
        }

        /// <summary>
        /// Maps an admin data type to a C# type name and returns null for anything else, which
        /// callers treat as not simple. Example: picture gives string, integer gives int.
        /// </summary>
        string SimpleTypeName(string dataType)
        {
            if (dataType == "string" || dataType == "text" || dataType == "picture")
                return "string";
            else if (dataType == "integer")
                return "int";
            else if (dataType == "float")
                return "float";
            else if (dataType == "boolean")
                return "bool";
            else
                return null;
        }

        /// <summary>
        /// Reserves a place in sb for a builder struct. The registered function renders the
        /// struct's own builder, so the struct text appears here even though the call below fills
        /// it afterwards. When the struct is moved to root, its text goes into moveToRootTypesList
        /// instead, and the reserved place renders only a space.
        /// </summary>
        void GenerateJBuilderStructWrap(TemplateEntry entry, Entry param, string trigger, string triggerClassName, Dictionary<string, object> json, StringBuilderWithActions sb, List<StringBuilderWithActions> moveToRootTypesList, List<string> generatedTypes, bool inner, bool choice = false)
        {
            var structBuilder = new StringBuilderWithActions();
            var inners = new List<StringBuilderWithActions>();
            inners.Add(structBuilder);
            sb.AddAction(() =>
            {
                string result = string.Empty;
                foreach (var a in inners)
                {
                    result += a.ToString() + " ";
                }
                return result;
            });
            var moveToRoot = GenerateJBuilderStruct(entry, param, trigger, triggerClassName, json, structBuilder, moveToRootTypesList, generatedTypes, inner, choice);
            if (moveToRoot != null)
                moveToRootTypesList.Add(moveToRoot);
        }

        /// <summary>
        /// Emits enum enumName with None = 0, then one member per non-empty key of json[selector].
        /// For each key it adds a constructor line that compares the local named selector with the
        /// key text and assigns the member. The caller declares that local before this runs.
        /// </summary>
        void GenerateEnum(TemplateEntry entry, StringBuilderWithActions sb, StringBuilderWithActions sbConstructor, string enumName, string selector, string jsonParamName, Dictionary<string, object> json)
        {
            sb.AppendLine(Utils.F("public enum {0} {{ None = 0, ", enumName));
            foreach (var jsonEnum in (json[selector] as Dictionary<string, object>))
            {
                if (Utils.IsNonEmpty(jsonEnum.Key))
                {
                    bool v = false;
                    // text is the member name. original repeats the lookup without the
                    // underscore-joining step and is the string compared at runtime. CheckedWord
                    // flags Cyrillic left in the key.
                    string text = GetWord(jsonEnum.Key.ToString(), out v);
                    string original = GetWord(jsonEnum.Key.ToString(), out v, false);
                    CheckedWord(entry, jsonEnum.Key.ToString(), v);
                    sb.AppendLine(text + ",");
                    sbConstructor.AppendLine(Utils.F("if({0} == \"{1}\") this.{2} = {3}.{4};", selector, original, jsonParamName, enumName, text));
                }
            }
            sb.AppendLine("};");
        }

        /// <summary>
        /// Generates one builder class from json[trigger], whose entries map field keys to type
        /// strings. Returns the filled builder when moveTypeToRoot names the class, else null; the
        /// wrap adds a non-null result to moveToRootTypesList. Nested struct and choice types are
        /// generated once each, tracked by raw name in generatedTypes.
        /// </summary>
        StringBuilderWithActions GenerateJBuilderStruct(TemplateEntry entry, Entry param, string trigger, string triggerClassName, Dictionary<string, object> json, StringBuilderWithActions sb, List<StringBuilderWithActions> moveToRootTypesList, List<string> generatedTypes, bool inner, bool choice = false)
        {
            // Default class name: the trigger after replaceJBClassName renaming, camel-cased.
            if (triggerClassName == null)
                triggerClassName = GetJBClassName(trigger).CamelName();
            // The param's type becomes this class; callers that need a list or object type
            // overwrite it afterwards.
            if (param != null)
                param.VariableTypeName = triggerClassName;
            var isServerDataEntry = entry.IsServerDataEntry;
            Invs.Inv(entry != null, "templateEntry != null");
            Invs.Inv(trigger != null, "trigger != null", entry.Label);

            var sbConstructor = new StringBuilderWithActions();
            var sbCopyConstructor = new StringBuilderWithActions();
            var sbCopyConstructorParams = new StringBuilderWithActions();

            var triggerCamelName = trigger.CamelName();
            var moveToRoot = IsMoveTypeToRoot(entry, triggerCamelName);
            // Writing into a fresh builder detaches the class text from the caller's position, so
            // it is placed wherever the root list is rendered.
            if (moveToRoot)
                sb = new StringBuilderWithActions();

            if (!json.ContainsKey(trigger) && param.IsCustom)
                return moveToRoot ? sb : null;

            Invs.Inv(json.ContainsKey(trigger), "json.ContainsKey(trigger)", trigger);

            var jsonParams = (json[trigger] as Dictionary<string, object>);

            var refsValidators = new List<string>();

            sb.AppendLine(Utils.F("public class {0}", triggerClassName));
            // The interface clause is a function, so it is decided by the refsValidators count at
            // render time.
            sb.AddAction(() => refsValidators.Count == 0 ? string.Empty : " : global::Assets.Scripts.ServerData.IIsAllLinksValid ");
            sb.AppendLine("{");

            // JSON constructor; its body is sbConstructor, which the field loop below fills.
            sb.AppendLine(Utils.F("public {0} (ServerData.Storage storage, Dictionary<string,object> data) {{ this.Storage = storage; ", triggerClassName));
            sb.AddAction(() => sbConstructor.ToString());

            sb.AppendLine("}");

            // Member-wise constructor. Its parameter list and body are both filled per field
            // below, so parameters and assignments come in the same order.
            sb.AppendLine(Utils.F("public {0} (ServerData.Storage storage", triggerClassName));
            sb.AddAction(() => sbCopyConstructorParams.ToString());
            sb.AppendLine(") { this.Storage = storage; ");
            sb.AddAction(() => sbCopyConstructor.ToString());
            sb.AppendLine("}");

            sb.AppendLine("public readonly ServerData.Storage Storage;");

            // One member per JSON entry: the type string decides the C# type and the lines added
            // to both constructors.
            foreach (var jp in jsonParams)
            {
                var jpValue = (string)jp.Value;
                var jpName = jp.Key.CamelName();

                // C# forbids a member named like its enclosing type, so a clash gets a Var suffix.
                if (jpName == triggerClassName)
                    jpName += "Var";

                // Parameter name for this field in the member-wise constructor.
                var jsonParamName = Entry.LocalParamName(jp.Key);

                // Integers use the same IntEx-backed property as top-level integer params, read
                // with 0 as the fallback.
                if (jpValue == "integer")
                {
                    sb.AppendLine(Utils.F(@"public int {0} {{ get{{ return {0}_countable_helper__.Val; }} private set {{ {0}_countable_helper__.Val = value; }} }}", jpName));
                    sb.AppendLine(Utils.F(@"readonly IntEx {0}_countable_helper__ = IntEx.Create();", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0}_countable_helper__.Val = JsonUtils.JsonGetIntAlways(\"{1}\", data, 0);", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0}_countable_helper__.Val = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", int {0}", jsonParamName));
                }
                else if (jpValue == "float")
                {
                    sb.AppendLine(Utils.F("public readonly float {0};", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.JsonGetFloat(\"{1}\", data, 0);", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", float {0}", jsonParamName));
                }
                else if (jpValue == "boolean" || jpValue.StartsWith("boolean#"))
                {
                    sb.AppendLine(Utils.F("public readonly bool {0};", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.JsonGet(\"{1}\", data, false);", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", bool {0}", jsonParamName));
                }
                else if (jpValue == "string" || jpValue == "text" || jpValue.StartsWith("string#"))
                {
                    sb.AppendLine(Utils.F("public readonly string {0};", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.JsonGet<string>(\"{1}\", data, string.Empty);", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", string {0}", jsonParamName));
                }
                else if (jpValue.StartsWith("mapPoints"))
                {
                    sb.AppendLine(Utils.F("public readonly List<string> {0};", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.JsonGetAlways<List<object>>(\"{1}\", data, new List<object>()).ConvertAll(item => item.ToString());", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", List<string> {0}", jsonParamName));
                }
                else if (jpValue.StartsWith("scenesList"))
                {
                    sb.AppendLine(Utils.F("public readonly string {0};", jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.JsonGetAlways<string>(\"{1}\", data, string.Empty);", jpName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", string {0}", jsonParamName));
                }
                else if (jpValue.StartsWith("select<"))
                {
                    var sel = JDBuilderGetSelectName(jpValue);
                    var enumName = EnumTypeName(sel);
                    sbConstructor.AppendLine(Utils.F("var {0} = JsonUtils.JsonGet<string>(\"{1}\", data, string.Empty);", sel, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", {0} {1}", enumName, jsonParamName));
                    GenerateEnum(entry, sb, sbConstructor, enumName, sel, jpName, json);
                    sb.AppendLine(Utils.F("public readonly {0} {1};", enumName, jpName));
                }
                else if (jpValue.StartsWith("object<"))
                {
                    GenerateJBuilderObject(entry, jpValue, jpName, jsonParams, jsonParamName, jp, sb, sbConstructor, sbCopyConstructor, sbCopyConstructorParams, inner);
                }
                else if (jpValue.StartsWith("array<"))
                {
                    // array<select<name>>: members take the names GetWord gives without underscore
                    // joining. Each JSON list element equal to such a name is converted with
                    // Enum.Parse and added. The if-lines for all keys are joined into a single
                    // constructor line.
                    if (jpValue.StartsWith("array<select<")) {
                        var sel = Utils.SubstringBetween(jpValue, "select<", ">");
                        var enumName = EnumTypeName(sel);
                        sb.AppendLine(Utils.F("public enum {0} {{ None = 0, ", enumName));

                        var jpCase = string.Empty;
                        foreach (var jsonEnum in (json[sel] as Dictionary<string, object>))
                        {
                            if (Utils.IsNonEmpty(jsonEnum.Key))
                            {
                                bool v = false;
                                string original = GetWord(jsonEnum.Key.ToString(), out v, false);
                                string text = original;
                                CheckedWord(entry, jsonEnum.Key.ToString(), v);
                                sb.AppendLine(text + ",");
                                jpCase += Utils.F("if(c == \"{1}\") this.{2}.Add( ({3}) System.Enum.Parse(typeof({3}), c) );", enumName, original, jpName, enumName, text);
                            }
                        }
                        sb.AppendLine("};");

                        sb.AppendLine(Utils.F("public readonly List<{0}> {1} = new List<{0}>();", enumName, jpName));

                        sbConstructor.AppendLine(Utils.F("this.{0} = new List<{1}>();", jpName, enumName));
                        sbConstructor.AppendLine(Utils.F("if( data.ContainsKey(\"{0}\") && data[\"{0}\"] is List<object> )", jp.Key));
                        sbConstructor.AppendLine(Utils.F("foreach(string c in (data[\"{0}\"] as List<object>)) {{", jp.Key));
                        sbConstructor.AppendLine(jpCase);
                        sbConstructor.AppendLine("}");

                        sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                        sbCopyConstructorParams.Append(Utils.F(", List<{0}> {1}", enumName, jsonParamName));
                    } else if (jpValue.StartsWith("array<custom"))
                    { }
                    else if (GenerateJBuilderArrayOfStruct(entry, jpValue, ref jpName, jp.Key, json, sb, moveToRootTypesList, generatedTypes, sbConstructor, sbCopyConstructor, sbCopyConstructorParams))
                    {
                        sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jp.Key));
                    }
                    else
                    {
                        // Any other array is read as array<choice<name>>. The choice class is
                        // generated once, and the list is filled from the values of a JSON object
                        // rather than from a JSON array.
                        var innerTypeNameText = Utils.SubstringBetween(jpValue, "choice<", ">");
                        Console.WriteLine("innerTypeNameText=" + innerTypeNameText);
                        if (!generatedTypes.Contains(innerTypeNameText))
                        {
                            generatedTypes.Add(innerTypeNameText);
                            GenerateJBuilderStructWrap(entry, null, innerTypeNameText, null, json, sb, moveToRootTypesList, generatedTypes, true, true);
                        }

                        var innerTypeName = innerTypeNameText.CamelName();
                        sb.AppendLine(Utils.F("public readonly List<{0}> {1} = new List<{0}>();", innerTypeName, jpName));
                        sbConstructor.AppendLine(Utils.F("this.{0} = new List<{1}>();", jpName, innerTypeName));
                        sbConstructor.AppendLine(Utils.F("if( data.ContainsKey(\"{0}\") )", jp.Key));
                        sbConstructor.AppendLine(Utils.F("foreach(var c in (data[\"{0}\"] as Dictionary<string,object>)) {{", jp.Key));
                        sbConstructor.AppendLine(Utils.F("this.{0}.Add(new {1}(storage, c.Value as Dictionary<string,object>));", jpName, innerTypeName));
                        sbConstructor.AppendLine("}");
                        sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                        sbCopyConstructorParams.Append(Utils.F(", List<{0}> {1}", innerTypeName, jsonParamName));
                    }
                }
                else if (jpValue.StartsWith("struct<"))
                {
                    var innerTypeNameText = Utils.SubstringBetween(jpValue, "struct<", ">");
                    var innerTypeName = innerTypeNameText.CamelName();
                    if (!generatedTypes.Contains(innerTypeNameText) && innerTypeName != "None")
                    {
                        generatedTypes.Add(innerTypeNameText);
                        GenerateJBuilderStructWrap(entry, null, innerTypeNameText, null, json, sb, moveToRootTypesList, generatedTypes, true);
                    }
                    // The Var suffix avoids a member named like its own type or like the enclosing
                    // class.
                    if (innerTypeName == jpName || triggerClassName == jpName)
                        jpName += "Var";
                    sb.AppendLine(Utils.F("public readonly {0} {1};", innerTypeName, jpName));
                    if (choice)
                    {
                        sbConstructor.AppendLine(Utils.F("if( data[\"choice\"].ToString() == \"{0}\")", jp.Key));
                        sbConstructor.AppendLine(Utils.F("  this.{0} = new {1}(storage, data);", jpName, innerTypeName));
                    }
                    else
                    {
                        sbConstructor.AppendLine(Utils.F("this.{0} = new {1}(storage, data[\"{2}\"] as Dictionary<string,object>);", jpName, innerTypeName, jp.Key));
                    }
                    sbCopyConstructor.AppendLine(Utils.F("  this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", {0} {1}", innerTypeName, jsonParamName));
                }
                else if (jpValue.StartsWith("choice<"))
                {
                    // choice<name>: the choice class is generated once, and the field is built
                    // from the JSON object under its key.
                    var innerTypeNameText = Utils.SubstringBetween(jpValue, "choice<", ">");
                    if (!generatedTypes.Contains(innerTypeNameText))
                    {
                        generatedTypes.Add(innerTypeNameText);
                        GenerateJBuilderStructWrap(entry, null, innerTypeNameText, null, json, sb, moveToRootTypesList, generatedTypes, true, true);
                    }
                    var innerTypeName = innerTypeNameText.CamelName();
                    if (triggerClassName == jpName)
                        jpName += "Var";
                    sb.AppendLine(Utils.F("public readonly {0} {1};", innerTypeName, jpName));
                    sbConstructor.AppendLine(Utils.F("this.{0} = new {1}(storage, data[\"{2}\"] as Dictionary<string,object>);", jpName, innerTypeName, jp.Key));
                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {2};", jpName, innerTypeName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", {0} {1}", innerTypeName, jsonParamName));
                }
                else if (jpValue.StartsWith("index<"))
                {
                    // Two layouts. "index<item,code,integer>" gives target item, key field code
                    // and value type int; an "&..." suffix on the last part is cut off first.
                    // "index<&float,item,code>" gives value type float, target item, key field
                    // code, and marks the pair as reversed. A single part makes the key field
                    // "id".
                    var id = Utils.SubstringBetween(jpValue, "index<", ">").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    string typeName = null;
                    string typeIndexId = null;
                    string idTypeName = null;
                    bool reversed = false;
                    if (id[0][0] != '&')
                    {
                        var ampIndex = id[id.Length - 1].IndexOf("&");
                        if (ampIndex == -1)
                            ampIndex = id[id.Length - 1].Length;
                        idTypeName = SimpleTypeName(id[id.Length - 1].Substring(0, ampIndex));
                        typeName = id[0];
                        typeIndexId = id.Length > 1 ? id[1] : "id";
                    }
                    else
                    {
                        idTypeName = SimpleTypeName(id[0].Substring(1));
                        typeName = id[1];
                        typeIndexId = id[2];
                        reversed = true;
                    }
                    
                    // Both lookups find the same template by file name: typeVar supplies the
                    // Storage member name, and t supplies the params.
                    var typeVar = _templates.FirstOrDefaultValue(x => x.FileName == typeName);
                    Invs.Inv(typeVar != null, "typeVar != null : ");

                    var t = _templates.Values.FirstOrDefault(x => x.FileName == typeName);
                    var tryGetTypeIndexId = t.Params.Find(x => x.AdminLabel == typeIndexId);
                    // Key type is the SimpleTypeName of the target's param with that label, or int
                    // when there is no such param, in which case keys are compared with Id.
                    var tryGetTypeIndexIdTypeName = tryGetTypeIndexId == null ? "int" : SimpleTypeName(tryGetTypeIndexId.AdminDataType);

                    var dictionaryTypeName = Utils.F("Dictionary<{0},{1}>", tryGetTypeIndexIdTypeName, idTypeName);
                    sb.AppendLine(Utils.F("private readonly {1} _{0} = new {1}();", jpName, dictionaryTypeName));

                    var jsonTypeName = JDBuilderGetObjectTypeName(jpValue);
                    var jsonVariableName = MultipleTimeName(inner, jsonTypeName);
                    sbConstructor.AppendLine(Utils.F("var t{0} = JsonUtils.JsonGet<Dictionary<string,object>>(\"{1}\", data, new Dictionary<string,object>());", jpName, jp.Key));

                    // String keys are stored as read; other key types go through that type's
                    // Parse, for example int.Parse on the JSON key text "12".
                    if(tryGetTypeIndexIdTypeName == "string")
                        sbConstructor.AppendLine(Utils.F("foreach(var c in t{0}) this._{0}.Add(c.Key, JsonUtils.CastTo{1}(c.Value));", jpName, idTypeName.CamelName()));
                    else
                        sbConstructor.AppendLine(Utils.F("foreach(var c in t{0}) this._{0}.Add({2}.Parse(c.Key), JsonUtils.CastTo{1}(c.Value));", jpName, idTypeName.CamelName(), tryGetTypeIndexIdTypeName));

                    sbCopyConstructor.AppendLine(Utils.F("this._{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", {0} {1}", dictionaryTypeName, jsonParamName));

                    // The property resolves each stored key to the matching Storage object. The
                    // reversed layout puts the value first in each pair.
                    if (reversed)
                        sb.AppendLine(Utils.F("public IEnumerable<KeyValuePair<{1},{0}>> {2} {{ get{{ foreach(var c in _{2}) {{ yield return new KeyValuePair<{1},{0}>( c.Value, this.Storage.{4}.FirstOrDefaultValue(x=>x.{3} == c.Key) ); }} }} }}", t.TypeName, idTypeName, jpName, tryGetTypeIndexId != null ? tryGetTypeIndexId.VariableName : "Id", typeVar.VarName));
                    else
                        sb.AppendLine(Utils.F("public IEnumerable<KeyValuePair<{0},{1}>> {2} {{ get{{ foreach(var c in _{2}) {{ yield return new KeyValuePair<{0},{1}>( this.Storage.{4}.FirstOrDefaultValue(x=>x.{3} == c.Key), c.Value ); }} }} }}", t.TypeName, idTypeName, jpName, tryGetTypeIndexId != null ? tryGetTypeIndexId.VariableName : "Id", typeVar.VarName));
                }
                else if (jpValue.StartsWith("custom<"))
                {
                    // custom<name>: the field's type is the class generated from the custom file
                    // of that label, in the Customs namespace.
                    var innerTypeNameText = Utils.SubstringBetween(jpValue, "custom<", ">");
                    var innerTypeName = "Customs." + innerTypeNameText.CamelName();
                    sb.AppendLine(Utils.F("public readonly {0} {1};", innerTypeName, jpName));

                    var jbCustom = _templatesJBCustom.Find(x => x.Label == innerTypeNameText);
                    // A custom enum is built from the field's string through the generated
                    // <Name>Constructor.Create. Other custom types receive the whole data object
                    // plus the field key as fieldName.
                    if (jbCustom != null && jbCustom.IsCustomEnum)
                        sbConstructor.AppendLine(Utils.F("this.{0} = ServerData.Customs.{1}Constructor.Create((string){2});", jpName, jbCustom.CustomEnumClassName, "data[\"" + jp.Key + "\"]"));
                    else
                        sbConstructor.AppendLine(Utils.F("this.{0} = new {1}(storage, data, \"{2}\");", jpName, innerTypeName, jp.Key));

                    sbCopyConstructor.AppendLine(Utils.F("this.{0} = {1};", jpName, jsonParamName));
                    sbCopyConstructorParams.Append(Utils.F(", {0} {1}", innerTypeName, jsonParamName));
                }
                else
                {
                    // An unrecognised type string stops generation, with the key and type string
                    // in the message.
                    throw new Exception(Utils.F("JDBuilder error {0} {1}", jp.Key, jpValue));
                }
            }

            GenIsAllLinksValid(sb, refsValidators, true);
            sb.AppendLine("}").AppendLine();
            
            return moveToRoot ? sb : null;
        }

        /// <summary>
        /// Emits a struct field that links to another template. The caller passes the member name
        /// as jsonParamName and the constructor parameter name as paramName. With three or more
        /// comma parts whose second part is not id, and only for the listed type and member pairs,
        /// the link goes through that named field stored as a string. Everything else stores an int
        /// id resolved with GetFrom.
        /// </summary>
        void GenerateJBuilderObject(TemplateEntry entry, string paramType, string jsonParamName, Dictionary<string, object> jsonParams, string paramName, KeyValuePair<string, object> jsonParam, StringBuilderWithActions sb, StringBuilderWithActions sbConstructor, StringBuilderWithActions sbCopyConstructor, StringBuilderWithActions sbCopyConstructorParams, bool inner)
        {
            // Example: object<mission,code,x> splits into "object<mission", "code" and "x>", so
            // lo[1] is code.
            var lo = paramType.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (lo.Length > 2 && lo[1] != "id")
            {
                if ((entry.TypeName == "Bonus") ||
                    (entry.TypeName == "Mission" && jsonParamName == "Scene") ||
                    (entry.TypeName == "Item" && jsonParamName != "MoneyType"))
                {
                    var linkFieldName = lo[1].CamelName();
                    var rightType = JDBuilderGetObjectTypeName(paramType);

                    sb.AppendLine(Utils.F("readonly string _{0};", jsonParamName));
                    var multipleRightType = MultipleTimeName(inner, rightType);
                    sb.AppendLine(Utils.F("public global::ServerData.{3} {0} {{ get{{ return Storage.{1}.FirstOrDefaultValue(x => x.{2} == _{4}); }} }}", jsonParamName, multipleRightType, linkFieldName, rightType, jsonParamName));

                    sbConstructor.AppendLine(Utils.F("this._{0} = JsonUtils.JsonGetString(\"{1}\", data, null);", jsonParamName, jsonParam.Key));
                    // The copy constructor stores the named field of the passed object, or null
                    // when no object is passed.
                    sbCopyConstructor.AppendLine(Utils.F("this._{0} = {1} != null ? {1}.{2} : null;", jsonParamName, paramName, linkFieldName));
                    sbCopyConstructorParams.Append(Utils.F(", global::ServerData.{0} {1}", rightType, paramName)); return;
                }
            }
            var jpType = "int";
            var defVal = "0";
            var defValGetter = "JsonGetIntAlways";

            string idProperity = null;
            // Money.MoneyType is found by its Code field through FindValue instead of by id.
            if (entry.TypeName == "Money" && jsonParamName == "MoneyType")
                idProperity = "Code";

            sb.AppendLine(Utils.F("readonly {1} _{0};", jsonParamName, jpType));
            var rt = JDBuilderGetObjectTypeName(paramType);
            var mrt = MultipleTimeName(inner, rt);
            // "this," selects the GetFrom overload with a caller argument; it is emitted only for
            // top-level ServerDataEntry classes.
            if (idProperity == null)
                sb.AppendLine(Utils.F("public global::ServerData.{3} {0} {{ get{{ return global::Assets.Scripts.ServerData.ServerDataGenerator.GetFrom( {4} Storage.{1}, _{0}, \"{2}\" ); }} }}", jsonParamName, mrt, entry.TypeName, rt, (entry.IsServerDataEntry && !inner) ? "this," : string.Empty));
            else
                sb.AppendLine(Utils.F("public global::ServerData.{3} {0} {{ get{{ return Storage.{1}.FindValue(x => x.{5} == _{0}); }} }}", jsonParamName, mrt, entry.TypeName, rt, (entry.IsServerDataEntry && !inner) ? "this," : string.Empty, idProperity));
            sbConstructor.AppendLine(Utils.F("this._{0} = JsonUtils.{3}(\"{1}\", data, {2});", jsonParamName, jsonParam.Key, defVal, defValGetter));
            // The copy constructor keeps the linked object's Id, or 0 for null, which GetFrom maps
            // back to null.
            sbCopyConstructor.AppendLine(Utils.F("this._{0} = {1} != null ? {1}.Id : 0;", jsonParamName, paramName));
            sbCopyConstructorParams.Append(Utils.F(", global::ServerData.{0} {1}", rt, paramName));
        }

        /// <summary>
        /// array&lt;custom&lt;name&gt;&gt; root: declares a list of the custom class and fills it
        /// from a JSON list, building each element from its dictionary with this.Storage.
        /// </summary>
        void GenerateJdBuilderArrayOfCustom(TemplateEntry templateEntry, Entry param, Dictionary<string, object> json, string rootTex)
        {
            var jsonParamName = Utils.SubstringBetween(rootTex, "array<custom<", ">");
            var sb = templateEntry.sb;
            var pn = param.VariableName;

            var jpType = "Customs." + TemplateTypeName(jsonParamName);

            sb.AppendLine(Utils.F("public readonly List<{1}> {0} = new List<{1}>();", pn, jpType));

            templateEntry.sbConstructor.AppendLine(Utils.F("List<object> c{0};", pn));
            templateEntry.sbConstructor.AppendLine(Utils.F("var r{0} = new List<{1}>();", pn, jpType));
            templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out c{0}, \"{1}\");", pn, param.AdminLabel));
            templateEntry.sbConstructor.AppendLine(Utils.F("foreach(Dictionary<string,object> c in c{0})", pn));
            templateEntry.sbConstructor.AppendLine(Utils.F("r{0}.Add(new {1}(this.Storage, c));", pn, jpType));
            templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = r{0};", pn));
            // The list type is recorded so the member-wise constructor declares a parameter of the
            // same type.
            param.VariableTypeName = Utils.F("List<{0}>", jpType);
        }

        /// <summary>
        /// Handles a type string containing struct&lt;name&gt;: generates the struct once, declares
        /// a List member and fills it. With a comma in the type string the source is a JSON
        /// object's values; otherwise it is a JSON list. Returns false when there is no
        /// struct&lt;...&gt; part, so the caller falls through to its choice handling.
        /// </summary>
        bool GenerateJBuilderArrayOfStruct(TemplateEntry entry, string paramType, ref string jsonParamName, string jsonParamKey, Dictionary<string, object> json, StringBuilderWithActions sb, List<StringBuilderWithActions> moveToRootTypesList, List<string> generatedTypes, StringBuilderWithActions sbConstructor, StringBuilderWithActions sbCopyConstructor, StringBuilderWithActions sbCopyConstructorParams)
        {
            var rootTypeName = Utils.SubstringBetween(paramType, "struct<", ">");
            if (rootTypeName != null)
            {
                if (!generatedTypes.Contains(rootTypeName))
                {
                    generatedTypes.Add(rootTypeName);
                    GenerateJBuilderStructWrap(entry, null, rootTypeName, null, json, sb, moveToRootTypesList, generatedTypes, true);
                }
                var jpTypeName = rootTypeName.CamelName();

                // A list member named like its element type gets an s suffix, and the caller sees
                // the new name through ref.
                if (jpTypeName == jsonParamName)
                    jsonParamName += "s";

                sb.AppendLine(Utils.F("public readonly List<{0}> {1} = new List<{0}>();", jpTypeName, jsonParamName));

                sbConstructor.AppendLine(Utils.F("this.{0} = new List<{1}>();", jsonParamName, jpTypeName));
                sbConstructor.AppendLine(Utils.F("if( data.ContainsKey(\"{0}\") )", jsonParamKey));
                if (paramType.Contains(','))
                {
                    sbConstructor.AppendLine(Utils.F("foreach(var c in (Dictionary<string,object>)data[\"{0}\"]) {{", jsonParamKey));
                    sbConstructor.AppendLine(Utils.F("this.{0}.Add(new {1}(storage, c.Value as Dictionary<string,object>));", jsonParamName, jpTypeName));
                }
                else
                {
                    sbConstructor.AppendLine(Utils.F("foreach(var c in JsonUtils.GetList<object>(data, \"{0}\")) {{", jsonParamKey));
                    sbConstructor.AppendLine(Utils.F("this.{0}.Add(new {1}(storage, c as Dictionary<string,object>));", jsonParamName, jpTypeName));
                }
                sbConstructor.AppendLine("}");
                // The parameter is named after the JSON key. Its assignment in the member-wise
                // constructor is emitted by the struct caller, not here.
                sbCopyConstructorParams.Append(Utils.F(", List<{0}> {1}", jpTypeName, jsonParamKey));

                return true;
            }
            return false;
        }

        /// <summary>
        /// index&lt;key,value&gt; with two simple types becomes a Dictionary of the mapped C#
        /// types; for example, index&lt;string,integer&gt; gives Dictionary&lt;string,int&gt;. Any
        /// other shape returns false, so the caller tries the template-index forms.
        /// </summary>
        bool GenerateJdBuilderSimpleIndex(TemplateEntry templateEntry, Entry param, Dictionary<string, object> json, string[] parts)
        {
            if (parts.Length != 2 || (!IsSimpleType(parts[0])) || (!IsSimpleType(parts[1])))
                return false;

            var n = param.VariableName;

            var tkey = SimpleTypeName(parts[0]);
            var tvalue = SimpleTypeName(parts[1]);

            param.VariableTypeName = Utils.F("Dictionary<{0},{1}>", tkey, tvalue);
            templateEntry.sb.AppendLine(Utils.F("public readonly {1} {0} = new {1}();", n, param.VariableTypeName));
            templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", n));

            var hashName = "t" + n;
            templateEntry.sbConstructor
                    .AppendLine(Utils.F("Dictionary<string,object> {0};", hashName))
                    .AppendLine(Utils.F("g.Get(out {0},\"{1}\");", hashName, param.AdminLabel))
                    .AppendLine(Utils.F("foreach(var c in {0}) {{ {1}.Add( JsonUtils.CastTo{2}(c.Key), JsonUtils.CastTo{3}(c.Value) ); }}", hashName, n, tkey.CamelName(), tvalue.CamelName()));
            return true;
        }

        /// <summary>
        /// array&lt;choice&lt;name&gt;&gt; root: json[name] maps each choice key to a
        /// struct&lt;...&gt; type string. One class is generated per distinct struct name, and a
        /// Create method turns each list element into the class chosen by its choice field.
        /// </summary>
        void GenerateJdBuilderArrayOfChoice(TemplateEntry templateEntry, Entry param, Dictionary<string, object> json, string rootTex)
        {
            var jsonParamName = Utils.SubstringBetween(rootTex, "array<choice<", ">");
            var jsonParams = (json[jsonParamName] as Dictionary<string, object>);

            var sb = templateEntry.sb;
            var pn = param.VariableName;

            var cj = JsonUtils.GetByPath(json, new string[]{ jsonParamName });

            var jpTypesNames = new List<string>();
            var jpTypesFormatted = new List<string>();
            var moveToRootTypesList = new List<StringBuilderWithActions>();
            var jpTypesD = new Dictionary<string, string>();
            foreach (var o in cj)
            {
                var trigger = (string)o.Value;
                var structName = Utils.SubstringBetween(trigger, "struct<", ">");
                var originName = structName;
                // A struct used by several choice keys gets one class per key. If keys a and b
                // both use struct<reward>, b's class name is reward plus b's GetWord form,
                // camel-cased.
                if (jpTypesNames.Contains(structName))
                {
                    var t = false;
                    structName += GetWord(o.Key, out t).CamelName();
                }
                if (!jpTypesNames.Contains(structName))
                {
                    jpTypesNames.Add(structName);
                    // Each call sets the param's type to the struct class; the list type assigned
                    // after the loop overrides it.
                    GenerateJBuilderStructWrap(templateEntry, param, originName, structName.CamelName(), json, templateEntry.sb, moveToRootTypesList, jpTypesFormatted, true);
                }
                jpTypesD.Add(o.Key, structName.CamelName());
            }
            // With one distinct struct the list is typed with that class; otherwise it holds
            // object.
            var typeName = jpTypesNames.Count > 1 ? "object" : jpTypesNames[0].CamelName();
            sb.AppendLine(Utils.F("public readonly List<{1}> {0} = new List<{1}>();", pn, typeName));
            sb.AppendLine(Utils.F("List<{1}> Create{0}(List<object> data) {{", pn, typeName));
            sb.AppendLine(Utils.F("List<{0}> r = new List<{0}>();", typeName));
            sb.AppendLine("foreach(Dictionary<string,object> c in data){");
            sb.AppendLine("var type = JsonUtils.JsonGet<string>(\"choice\", c);");
            foreach (var jp in cj.Keys)
            {
                // Each choice key adds one dispatch line. An element whose choice matches none of
                // them is passed to CantCreateJBuilderElement.
                sb.AppendLine(Utils.F("if(type == \"{0}\") {{ r.Add( new {1}(this.Storage, c) ); continue; }}", jp, jpTypesD[jp]));
            }
            sb.AppendLine(Utils.F("global::Assets.Scripts.ServerData.GeneratorUtils.CantCreateJBuilderElement(this, \"{0}\", type, c);", pn));
            sb.AppendLine("}");
            sb.AppendLine("return r;");
            sb.AppendLine("}");
            param.VariableTypeName = Utils.F("List<{0}>", typeName);
            
            // Choice elements may hold links, so the template's IsAllLinksValid also checks every
            // element in the list.
            templateEntry.RefsValidators.Add(Utils.F("if(!global::Assets.Scripts.ServerData.GeneratorUtils.IsAllLinksValid({0})) return false;", pn));

            templateEntry.sbConstructor.AppendLine(Utils.F("List<object> c{0};", pn));
            templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out c{0}, \"{1}\");", pn, param.AdminLabel));
            templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = Create{0}(c{0});", pn));
        }

        /// <summary>
        /// Generates a jdbuilder param from its builder JSON, whose root string decides the shape.
        /// object&lt; becomes an id link. array&lt;choice&lt; becomes a typed choice list.
        /// index&lt; becomes a list or dictionary. array&lt;custom&lt; becomes a custom list.
        /// struct forms become a struct, a struct list or a choice set. Other roots become a single
        /// choice object. Type classes are emitted first, then the member and its constructor
        /// lines.
        /// </summary>
        void GenerateJdBuilder(TemplateEntry templateEntry, Entry param, Dictionary<string, object> json = null)
        {
            try
            {
                var original = new StringBuilderWithActions();
                var jpTypesNames = new List<string>();
                var moveToRootTypesList = new List<StringBuilderWithActions>();

                // For template params, the builder JSON is stored as a string inside the admin
                // data; custom files pass their parsed JSON directly.
                if (json == null)
                    json = MiniJSON.Json.Deserialize(param.AdminData["builder"] as string) as Dictionary<string, object>;

                var rootText = (string)json["root"];
                // The text between the first < and the first >; for nested roots such as
                // array<struct<x>> it is replaced below.
                var rootJsonParamName = Utils.SubstringBetween(rootText, "<", ">");

                var isArrayOfStruct = false;
                var isStruct = false;
                var isRootObject = false;
                if (rootText.StartsWith("object<"))
                {
                    var typeName = Utils.SubstringBetween(rootText, "<", ">");
                    var parts = typeName.Split(new char[] { ',' });
                    // The root names another template by label, and its TypeName becomes the
                    // GetFrom type argument.
                    var templateType = _templates.FindValue(x => x.Label == parts[0]);

                    // inner is fixed to true here, so the Storage member name is pluralised and no
                    // "this," is passed.
                    var inner = true;
                    var jpType = "int";
                    var defVal = "0";
                    var defValGetter = "JsonGetIntAlways";
                    string idProperity = null;
                    var jsonParamName = param.AdminLabel;
                    var name = VariableName(param.AdminLabel);
                    templateEntry.sb.AppendLine(Utils.F("readonly {1} _{0};", name, jpType));
                    var rt = JDBuilderGetObjectTypeName(rootText);
                    var mrt = MultipleTimeName(inner, rt);

                    if (idProperity == null)
                        templateEntry.sb.AppendLine(Utils.F("public global::ServerData.{3} {0} {{ get{{ return global::Assets.Scripts.ServerData.ServerDataGenerator.GetFrom( {4} Storage.{1}, _{0}, \"{2}\" ); }} }}",
                           name, mrt, templateType.TypeName, rt, (templateType.IsServerDataEntry && !inner) ? "this," : string.Empty));
                    else
                        templateEntry.sb.AppendLine(Utils.F("public global::ServerData.{3} {0} {{ get{{ return Storage.{1}.FindValue(x => x.{5} == _{0}); }} }}",
                            name, mrt, templateType.TypeName, rt, (templateType.IsServerDataEntry && !inner) ? "this," : string.Empty, idProperity));
                     
                    templateEntry.sbConstructor.AppendLine(Utils.F("this._{0} = JsonUtils.{3}(\"{1}\", data, {2});", name, jsonParamName, defVal, defValGetter));
                    templateEntry.sbCopyConstructor.AppendLine(Utils.F("this._{0} = other._{0};", name, jsonParamName));
                    
                    // The param now describes the backing int field, which the member-wise
                    // constructor and ToString use.
                    param.VariableTypeName = "int";
                    param.VariableName = "_" + name;
                    return;
                }
                else if (rootText.StartsWith("array<choice<"))
                {
                    GenerateJdBuilderArrayOfChoice(templateEntry, param, json, rootText);
                    return;
                }
                else if (rootText.StartsWith("index<"))
                {
                    var idt = Utils.SubstringBetween(rootText, "index<", ">");
                    var id = idt.Split(new char[] { ',' });
                    if (GenerateJdBuilderSimpleIndex(templateEntry, param, json, id))
                        return;
                    // When the second part names a template by file name, the member becomes a
                    // list of the type of that template's param named by the third part. Example:
                    // index<&integer,item,code> with an item template gives a list of code's
                    // simple type.
                    param.IndexTemplate = _templates.Values.FirstOrDefault(x => x.FileName == id[1]);
                    if (param.IndexTemplate != null)
                        param.IndexParam = param.IndexTemplate.Params.Find(x => x.AdminLabel == id[2]);
                    else { var indexParts = Utils.SubstringBetween(rootText, "index<", ">").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string typeName = null;
                        string typeIndexId = null;
                        string idTypeName = null;
                        bool reversed = false;
                        if (indexParts[0][0] != '&')
                        {
                            var ampIndex = indexParts[indexParts.Length - 1].IndexOf("&");
                            if (ampIndex == -1)
                                ampIndex = indexParts[indexParts.Length - 1].Length;
                            idTypeName = SimpleTypeName(indexParts[indexParts.Length - 1].Substring(0, ampIndex));
                            typeName = indexParts[0];
                            typeIndexId = indexParts.Length > 1 ? indexParts[1] : "id";
                        }
                        else
                        {
                            idTypeName = SimpleTypeName(indexParts[0].Substring(1));
                            typeName = indexParts[1];
                            typeIndexId = indexParts[2];
                            reversed = true;
                        }

                        var typeVar = _templates.FirstOrDefaultValue(x => x.FileName == typeName);
                        var t = _templates.Values.FirstOrDefault(x => x.FileName == typeName);
                        var tryGetTypeIndexId = t.Params.Find(x => x.AdminLabel == typeIndexId);
                        var tryGetTypeIndexIdTypeName = tryGetTypeIndexId == null ? "int" : SimpleTypeName(tryGetTypeIndexId.AdminDataType);

                        var dictionaryTypeName = Utils.F("Dictionary<{0},{1}>", tryGetTypeIndexIdTypeName, idTypeName);

                        param.IndexTemplate = t;
                        param.IndexParam = tryGetTypeIndexId;

                        var jpNameU = param.VariableName;
                        var jpName = param.AdminLabel;
                        param.TypeName = dictionaryTypeName;
                        templateEntry.sb.AppendLine(Utils.F("private readonly {1} _{0} = new {1}();", jpNameU, dictionaryTypeName));
                        templateEntry.sbConstructor.AppendLine(Utils.F("var t{0} = JsonUtils.JsonGet<Dictionary<string,object>>(\"{1}\", data, new Dictionary<string,object>());", jpNameU, jpName));
                        
                        if (tryGetTypeIndexIdTypeName == "string")
                            templateEntry.sbConstructor.AppendLine(Utils.F("foreach(var c in t{0}) this._{0}.Add(c.Key, JsonUtils.CastTo{1}(c.Value));", jpNameU, idTypeName.CamelName()));
                        else
                            templateEntry.sbConstructor.AppendLine(Utils.F("foreach(var c in t{0}) this._{0}.Add({2}.Parse(c.Key), JsonUtils.CastTo{1}(c.Value));", jpNameU, idTypeName.CamelName(), tryGetTypeIndexIdTypeName));
                        
                        templateEntry.sbCopyConstructor.AppendLine(Utils.F("this._{0} = other._{0};", jpNameU));
                        templateEntry.sbConstructorWithParams.AppendLine(Utils.F(", {0} {1}", dictionaryTypeName, jpName));

                        if (reversed)
                            templateEntry.sb.AppendLine(Utils.F("public IEnumerable<KeyValuePair<{1},{0}>> {2} {{ get{{ foreach(var c in _{2}) {{ yield return new KeyValuePair<{1},{0}>( c.Value, this.Storage.{4}.FirstOrDefaultValue(x=>x.{3} == c.Key) ); }} }} }}", t.TypeName, idTypeName, jpNameU, tryGetTypeIndexId != null ? tryGetTypeIndexId.VariableName : "Id", typeVar.VarName));
                        else
                            templateEntry.sb.AppendLine(Utils.F("public IEnumerable<KeyValuePair<{0},{1}>> {2} {{ get{{ foreach(var c in _{2}) {{ yield return new KeyValuePair<{0},{1}>( this.Storage.{4}.FirstOrDefaultValue(x=>x.{3} == c.Key), c.Value ); }} }} }}", t.TypeName, idTypeName, jpNameU, tryGetTypeIndexId != null ? tryGetTypeIndexId.VariableName : "Id", typeVar.VarName));
                        return;
                    }
                } else if (rootText.StartsWith("array<custom<"))
                {
                    GenerateJdBuilderArrayOfCustom(templateEntry, param, json, rootText);
                    // isRootObject stops the later branches from declaring a member or constructor
                    // lines that the array-of-custom code already emitted.
                    isRootObject = true;
                }
                else if (rootText.Contains("struct"))
                {
                    // array<struct<...>> writes its list member and constructor lines straight
                    // into the template builders, while the struct class goes into original.
                    var innerStructOfArr = Utils.SubstringBetween(rootText, "array<struct<", ">");
                    if (innerStructOfArr != null)
                    {
                        // array<struct
                        isArrayOfStruct = true;
                        rootJsonParamName = innerStructOfArr;
                        templateEntry.ArrayOfChoices = null;
                        if (param.VariableTypeName == null)
                            param.VariableTypeName = "List<" + Utils.SubstringBetween(rootText, "struct<", ">").CamelName() + ">";
                        var paramName = param.VariableName;
                        GenerateJBuilderArrayOfStruct(templateEntry, rootText, ref paramName, param.AdminLabel, json, original, moveToRootTypesList, jpTypesNames, templateEntry.sbConstructor, templateEntry.sbCopyConstructor, templateEntry.sbConstructorWithParams);
                        param.VariableName = paramName;
                    }
                    else
                    {
                        // The first entry decides the shape. An array<choice<...>> value redirects
                        // to that choice set and records its key in ArrayOfChoices; anything else
                        // makes the root a single struct.
                        var c = json[rootJsonParamName] as Dictionary<string, object>;
                        var kv = c.First();
                        var innerChoiceArr = Utils.SubstringBetween((string)kv.Value, "array<choice<", ">");
                        if (innerChoiceArr != null)
                        {
                            rootJsonParamName = innerChoiceArr;
                            templateEntry.ArrayOfChoices = kv.Key;
                        }
                        else
                        {
                            isStruct = true;
                            templateEntry.ArrayOfChoices = rootJsonParamName;
                        }
                    }
                }
                var jpTypes = new Dictionary<string, object>();
                // jpTypes maps each option or field key of the root definition to its type string.
                // It stays empty for index roots, array<custom roots and roots named in the custom
                // setting.
                if (param.IndexTemplate == null && (!isRootObject) && !IsCustom(rootJsonParamName))
                    jpTypes = JsonUtils.GetByPath(json, new string[] { rootJsonParamName });

                if (param.IndexTemplate != null) {
                } else if (isStruct)
                {
                    // Custom templates wrap the struct in their own namespace block, because their
                    // text comes before the class namespace in the file.
                    if (templateEntry.IsCustom)
                        original.AddAction(() => "namespace " + DefaultNamespace + "{using System; using System.Collections.Generic; using Assets.Scripts.Common;");
                    GenerateJBuilderStructWrap(templateEntry, param, rootJsonParamName, null, json, original, moveToRootTypesList, jpTypesNames, true);
                    if (templateEntry.IsCustom)
                        original.AddAction(() => "}");
                }
                else if (isArrayOfStruct || isRootObject)
                {
                    Console.WriteLine(string.Empty);
                }
                else if (!templateEntry.IsCustom && rootText.StartsWith("choice<"))
                {
                    var choiceName = Utils.SubstringBetween(rootText, "choice<", ">");
                    var choiceJson = JsonUtils.Get<Dictionary<string, object>>(json, choiceName);
                    var choiceStructs = new List<string>();
                    foreach (var t in jpTypes)
                    {
                        var structName = Utils.SubstringBetween((string)t.Value, "struct<", ">");
                        if (!choiceStructs.Contains(structName))
                        {
                            choiceStructs.Add(structName);
                            GenerateJBuilderStructWrap(templateEntry, param, structName, null, json, original, moveToRootTypesList, jpTypesNames, true);
                        }
                    }
                }
                else if (templateEntry.IsCustom)
                {
                    // A custom file with a select< root becomes an enum named CustomEnumClassName
                    // with a member per option and a trailing None. A static Create maps an option
                    // string to its member, and any other string to None.
                    if (json.ContainsKey("root") && ((string)json["root"]).StartsWith("select<"))
                    {
                        original.AddAction(() => "namespace " + DefaultNamespace + "{ namespace Customs{");
                        templateEntry.IsCustomEnum = true;
                        var uname = templateEntry.CustomEnumClassName;

                        var root = (string)json["root"];
                        var select = JDBuilderGetSelectName(root);

                        original.AppendLine(Utils.F("public enum {0} {{ ", uname));
                        foreach (var k in jpTypes.Keys)
                        {
                            original.Append(k.CamelName());
                            original.Append(",");
                        }
                        original.AppendLine("None}");
                        original.Append(Utils.F("public class {0}Constructor {{", uname));
                        original.Append(Utils.F("public static {0} Create(string value) {{", uname));
                        foreach (var k in jpTypes.Keys)
                        {
                            original.Append(Utils.F("if(value == \"{0}\") return {1}.{2};", k, uname, k.CamelName()));
                        }
                        original.Append(Utils.F("return {0}.None; }}}}", uname));
                        original.AddAction(() => "}}");
                    }
                    else
                    {
                        original.AddAction(() => "namespace " + DefaultNamespace + "{using System; using System.Collections.Generic; using Assets.Scripts.Common;");
                        // A custom file with another root gets one struct class per value of the
                        // root definition.
                        foreach (var t in jpTypes.Values)
                        {
                            var innerTypeName = Utils.SubstringBetween((string)t, "<", ">");
                            GenerateJBuilderStructWrap(templateEntry, param, innerTypeName, null, json, original, moveToRootTypesList, jpTypesNames, true);
                        }
                        original.AddAction(() => "}");
                    }
                }
                else
                {
                    // Default: every value of the root definition is a struct type string
                    // generated as its own class.
                    foreach (var t in jpTypes)
                        GenerateJBuilderStructWrap(templateEntry, param, (string)t.Value, null, json, original, moveToRootTypesList, jpTypesNames, true);
                }
                // Types moved to root are rendered at this point of the template builder, not
                // nested where they were referenced.
                templateEntry.sb.AddAction(() =>
                {
                    string result = string.Empty;
                    foreach (var a in moveToRootTypesList)
                    {
                        result += a.ToString() + " ";
                    }
                    return result;
                });
                // The collected type text is appended now, and original then points at the class
                // builder, so the member declarations below go straight into the class.
                templateEntry.sb.AppendLine(original.ToString());
                original = templateEntry.sb;
                var pn = param.VariableName;

                if (param.IndexTemplate != null) {
                    param.VariableTypeName = Utils.F("List<{0}>", SimpleTypeName(param.IndexParam.AdminDataType));
                    original.AppendLine(Utils.F("public readonly {1} {0} = new {1}();", pn, param.VariableTypeName));
                } else if (isStruct)
                {
                    if (param.VariableTypeName == null)
                        param.VariableTypeName = rootJsonParamName.CamelName();
                    // For a custom param the field is declared in sbCustom further down, not here.
                    if (!param.IsCustom)
                        original.AppendLine(Utils.F("public readonly {1} {0};", pn, param.VariableTypeName));
                }
                else if (isRootObject)
                {
                    // do nothing
                }
                else if (isArrayOfStruct)
                {
                    Console.WriteLine(string.Empty);
                }
                else if (templateEntry.ArrayOfChoices != null)
                {
                    // Unlike the array<choice< root, this source is a JSON object whose values are
                    // the elements, found under the key recorded in ArrayOfChoices.
                    original.AppendLine(Utils.F("public readonly List<object> {0} = new List<object>();", pn));
                    original.AppendLine(Utils.F("List<object> Create{0}(Dictionary<string,object> data) {{", pn));
                    original.AppendLine("List<object> r = new List<object>();");
                    original.AppendLine(Utils.F("if( !data.ContainsKey(\"{0}\") ) return r;", templateEntry.ArrayOfChoices));
                    original.AppendLine(Utils.F("var data2 = JsonUtils.JsonGet<Dictionary<string,object>>(\"{0}\", data, new Dictionary<string,object>());", templateEntry.ArrayOfChoices));
                    original.AppendLine("foreach(Dictionary<string,object> c in data2.Values) {");
                    original.AppendLine("var type = JsonUtils.JsonGet<string>(\"choice\", c, \"\");");
                    foreach (var jpType in jpTypes.Keys)
                    {
                        original.AppendLine(Utils.F("if(type == \"{0}\") {{ r.Add( new {1}(this.Storage, c) ); continue; }}", jpType, jpType.CamelName()));
                    }
                    original.AppendLine(Utils.F("global::Assets.Scripts.ServerData.GeneratorUtils.CantCreateJBuilderElement(this, \"{0}\", type, c);", pn));
                    original.AppendLine("}");
                    original.AppendLine("return r;");
                    original.AppendLine("}");
                    param.VariableTypeName = "List<object>";

                    templateEntry.RefsValidators.Add(Utils.F("if(!global::Assets.Scripts.ServerData.GeneratorUtils.IsAllLinksValid({0})) return false;", pn));
                }
                else if (templateEntry.IsCustomEnum)
                {
                    Utils.DoNothing();
                }
                else
                {
                    // Single choice object: a custom param writes into sbCustom, so the text lands
                    // at the sbCustom point of the class. The enum <Name>E lists the options, and
                    // Create sets the matching <Name>Type before returning the object, or logs and
                    // returns null.
                    var s = param.IsCustom ? templateEntry.sbCustom : original;
                    var enumName = pn.CamelName() + "E";
                    s.AppendLine(Utils.F("public enum {0} {{", enumName));

                    foreach (var jpType in jpTypes.Keys)
                    {
                        s.AppendLine(Utils.F("{0},", jpType.CamelName()));
                    }
                    s.AppendLine("}");
                    s.AppendLine(Utils.F("public readonly object {0};", pn));
                    s.AppendLine(Utils.F("public {0} {1}Type {{ get; private set; }}", enumName, pn));
                    s.AppendLine(Utils.F("object Create{0}(Dictionary<string,object> data) {{", pn));
                    s.AppendLine("if( !data.ContainsKey(\"choice\") ) return null;");
                    s.AppendLine("var type = JsonUtils.JsonGet<string>(\"choice\", data,\"\");");
                    foreach (var jpType in jpTypes)
                    {
                        var jpTypeValue = (string)jpType.Value;
                        var jpTypeName = GetJBClassName(Utils.SubstringBetween(jpTypeValue, "<", ">")).CamelName();
                        s.AppendLine(Utils.F("if(type == \"{0}\") {{ {2}Type = {2}E.{3}; return new {1}(this.Storage, data); }}", jpType.Key, jpTypeName, pn.CamelName(), jpType.Key.CamelName()));
                    }
                    s.AppendLine(Utils.F("Utils.Log(\"Create{0} failed \" + type);", pn));
                    s.AppendLine("return null;");
                    s.AppendLine("}");
                    param.VariableTypeName = "object";
                    templateEntry.RefsValidators.Add(Utils.F("if(!global::Assets.Scripts.ServerData.GeneratorUtils.IsAllLinksValid({0})) return false;", pn));
                }
                // Every shape copies the member as is in the copy constructor.
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", pn));
                if (isStruct && templateEntry.IsCustom)
                {
                    templateEntry.sbCustom.AppendLine(Utils.F("public readonly {1} {0};", pn, param.VariableTypeName));
                    // A custom struct reads either the whole data or the sub-object named by
                    // fieldName, depending on how the enclosing class constructed it.
                    templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = new {1}(storage, fieldName == null ? data : (Dictionary<string,object>) data[fieldName]);", pn, param.VariableTypeName));
                }
                else if (!isStruct)
                {
                    if (param.IndexTemplate != null) {
                        templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out {0},\"{1}\");", pn, param.AdminLabel));
                    } else if (isArrayOfStruct || isRootObject)
                    {
                        // do nothing
                    }
                    else if (templateEntry.IsCustomEnum)
                    {
                        // do nothing
                    }
                    else
                    {
                        // Choice shapes read the sub-dictionary under the param label, or under
                        // fieldName for custom params, and hand it to the generated Create method.
                        templateEntry.sbConstructor.AppendLine(Utils.F("Dictionary<string,object> c{0};", pn));
                        if (param.IsCustom)
                            templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out c{0}, fieldName);", pn));
                        else
                            templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(out c{0}, \"{1}\");", pn, param.AdminLabel));
                        templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = Create{0}(c{0});", pn));
                    }
                }
                else
                {
                    templateEntry.sbConstructor
                        .AppendLine(Utils.F("Dictionary<string,object> c{0};", pn))
                        .AppendLine(Utils.F("g.Get(out c{0}, \"{1}\");", pn, param.AdminLabel))
                        .AppendLine(Utils.F("this.{0} = new {1}(storage, c{0});", pn, param.VariableTypeName))
                    ;
                }
            }
            catch (Exception e)
            {
                // Logs the template's file name and the message, then rethrows the original
                // exception.
                Utils.Log("GenerateJdBuilder error", templateEntry.FileName, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Example: "object&lt;mission,code&gt;" gives mission, then TemplateTypeName. The string
        /// needs a comma after the type name.
        /// </summary>
        string JDBuilderGetObjectTypeName(string s)
        {
            var i = s.IndexOf("<");
            var tString = s.Substring(i + 1, s.IndexOf(",") - i - 1);
            return TemplateTypeName(tString);
        }
        /// <summary>
        /// Example: "select&lt;color&gt;" gives color.
        /// </summary>
        string JDBuilderGetSelectName(string s)
        {
            var i = s.IndexOf("<");
            return s.Substring(i + 1, s.IndexOf(">") - i - 1);
        }

        /// <summary>
        /// object params: an array of the linked template's class, built element by element from
        /// the JSON through the template's constructor or its customNew factory. An unknown link_id
        /// is logged and produces no member.
        /// </summary>
        void GenerateObject(TemplateEntry templateEntry, Entry param)
        {
            var id = JsonUtils.JsonGetInt("link_id", param.AdminData);
            if (_templates.ContainsKey(id))
            {
                var template = _templates[id];
                var uname = template.TypeName;
                var propertyName = VariableName(param.AdminLabel);
                var name = "_" + propertyName;
                templateEntry.sb.AppendLine(Utils.F("{1}[] {0};", name, template.TypeName));
                templateEntry.sb.AppendLine(Utils.F(@"public {0}[] {1} {{ get{{ return {2}; }} }}", uname, propertyName, name));

                var custom = GetCustomNew(template);
                var createTypeName = custom != null ? custom : "new " + template.TypeName;
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", name));
                templateEntry.sbConstructor.AppendLine(Utils.F(@"this.{0} = g.GetArray( ""{1}"", (Dictionary<string,object> objHash) => {{ return {2} (storage, objHash); }} );", name, param.AdminLabel, createTypeName));
                param.VariableTypeName = Utils.F("{0}[]", template.TypeName);
            }
            else
            {
                Utils.Log("CANT GENERATE 'object'", templateEntry.Label, param.AdminLabel, id);
            }
        }

        /// <summary>
        /// A name that starts with a digit is split before each inner capital, and its first and
        /// last words are swapped before camel-casing. Example: 2xBonusMoney splits into 2x, Bonus
        /// and Money and becomes MoneyBonus2x before CamelName. The text must not be empty.
        /// </summary>
        internal static string VariableName(string text)
        {
            if (Utils.IsNumber(text[0])) {
                var res = System.Text.RegularExpressions.Regex.Replace(text, "(?!^)([A-Z])", " $1").Split(' ');
                var firstWord = res[0];
                res[0] = res[res.Length - 1];
                res[res.Length - 1] = firstWord;

                text = string.Empty;
                foreach (var k in res) {
                    text += k;
                }
            }
            return text.CamelName();
        }

        /// <summary>
        /// index params: keeps id-to-count pairs in a Dictionary&lt;int,int&gt; and exposes them as
        /// pairs of the linked object and its count. The linked object is read through the Storage
        /// indexer, which throws for an id not in Storage. An unknown link_id emits nothing.
        /// </summary>
        void GenerateIndex(TemplateEntry templateEntry, Entry param)
        {
            var id = JsonUtils.JsonGetInt("link_id", param.AdminData);
            if (_templates.ContainsKey(id))
            {
                var template = _templates[id];
                var keyType = "KeyValuePair<" + template.TypeName + ",int>";
                var propertyName = VariableName(param.AdminLabel);
                var name = "_" + propertyName;
                templateEntry.sb.AppendLine(Utils.F("readonly Dictionary<int,int> {0} = new Dictionary<int,int>();", name));
                templateEntry.sb.AppendLine(Utils.F("public IEnumerable<{0}> {1} {{ get{{ foreach(var c in {2}) yield return new {4}( Storage.{3}[c.Key], c.Value ); }} }}", keyType, propertyName, name, template.VarName, keyType));
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", name));

                templateEntry.sbConstructor.AppendLine(Utils.F("g.Get(this.{0}, \"{1}\");", name, param.AdminLabel));
                param.VariableTypeName = "Dictionary<int,int>";
            }
        }

        /// <summary>
        /// flags params: a [System.Flags] enum. Each admin data entry with a non-empty key becomes
        /// a member named from its value and numbered with its key, so the pair "4":"fire" gives
        /// "&lt;GetWord of fire&gt; = 4". The stored int is cast to the enum.
        /// </summary>
        void GenerateFlags(TemplateEntry templateEntry, Entry param)
        {
            var sb = templateEntry.sb;
            var enumName = EnumTypeName(param.AdminLabel);

            sb.AppendLine("[System.Flags]");
            sb.AppendLine(Utils.F("public enum {0} {{", enumName));
            foreach (var val in param.AdminData) // values:key,value
            {
                if (Utils.IsNonEmpty(val.Key))
                {
                    var isValid = false;
                    sb.AppendLine(Utils.F("{0} = {1},", GetWord(val.Value.ToString(), out isValid), val.Key));
                    CheckedWord(templateEntry, val.Value.ToString(), isValid);
                }
            }
            sb.AppendLine("};");

            var varName = GenParam(param.AdminLabel, enumName, sb);
            templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", varName));
            templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = ({2})JsonUtils.JsonGetIntAlways(\"{1}\", data, 0);", varName, param.AdminLabel, enumName));
            param.TypeName = enumName;
            param.VariableTypeName = enumName;
        }

        /// <summary>
        /// Prints the word and file so a translation can be added, and sets HasRusWords, which
        /// stops Generate before any file is written.
        /// </summary>
        void CheckedWord(TemplateEntry template, string word, bool isValid)
        {
            if (!isValid)
            {
                Console.WriteLine(Utils.F("RUS WORD {0} IN {1}. Add rus word translation in file ServerData/generated/__words__.txt", word, template.FileName));
                HasRusWords = true;
            }
        }

        /// <summary>
        /// select params: keys holds option values and values holds display words under the same
        /// keys. A numeric key value gets a member named from the matching word, numbered with that
        /// value; for example, keys a:"3" and values a:"gold" give "&lt;GetWord of gold&gt; = 3". A
        /// non-numeric key value is used verbatim as the member name. With no keys, no member is
        /// emitted.
        /// </summary>
        void GenerateSelect(TemplateEntry templateEntry, Entry param)
        {
            var multiple = param.AdminData.ContainsKey("multiple") && (param.AdminData["multiple"] as string) == "on";
            var sb = templateEntry.sb;
            var keys = JsonUtils.JsonGetHashtable("keys", param.AdminData);
            var values = JsonUtils.JsonGetHashtable("values", param.AdminData);
            if (keys.Count == 0)
                return;

            var enumName = EnumTypeName(param.AdminLabel);

            sb.AppendLine(Utils.F("public enum {0} {{", enumName));
            foreach (var kv in keys)
            {
                var kvi = 0;
                if ((kv.Value is string) && int.TryParse(kv.Value as string, out kvi))
                {
                    var val = values[kv.Key].ToString();
                    if (Utils.IsNonEmpty(val))
                    {
                        var isValid = false;
                        sb.AppendLine(Utils.F("{0} = {1},", GetWord(val, out isValid), kv.Value));
                        CheckedWord(templateEntry, val, isValid);
                    }
                }
                else if ((kv.Value is string) && Utils.IsNonEmpty(kv.Value as string))
                {
                    sb.AppendLine(Utils.F("{0},", kv.Value));
                }
            }
            // None takes int.MaxValue, away from the numbered options, and is the default
            // ParseEnum falls back to.
            sb.AppendLine("None = int.MaxValue");
            sb.AppendLine("};");

            param.TypeName = enumName;
            param.VariableTypeName = enumName;

            // A single select is one enum field. A multiple select is an array filled by GetEnums,
            // converting each int with Enum.ToObject.
            if (!multiple)
            {
                var varName = GenParam(param.AdminLabel, enumName, sb);
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", varName));
                templateEntry.sbConstructor.AppendLine(Utils.F("this.{0} = JsonUtils.ParseEnum<{2}>(data,\"{1}\",{2}.None);", varName, param.AdminLabel, enumName));
            }
            else
            {
                var varName = VariableName(param.AdminLabel);
                sb.AppendLine("public readonly " + enumName + "[] " + varName + ";");
                templateEntry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", varName));
                templateEntry.sbConstructor.AppendLine(Utils.F("JsonUtils.GetEnums<{1}>(out this.{0}, new {1}[] {{}}, \"{2}\", data, (_) => {{ return ({1}) System.Enum.ToObject(typeof({1}), _); }} );", varName, enumName, param.AdminLabel));
            }
        }

        /// <summary>
        /// Plural Storage member name for inner types: mission becomes missions, and a name already
        /// ending in s is kept. Outside inner types the name is returned unchanged.
        /// </summary>
        string MultipleTimeName(bool inner, string name)
        {
            return inner ? (name[name.Length - 1] == 's' ? name : name + "s") : name;
        }

        /// <summary>
        /// link params: a link_id to a known template becomes a list of ids when multiple is on, an
        /// int id resolved with GetFrom by default, or a copy of another template's field when
        /// value_field names one. Id links also register checks for IsAllLinksValid. An unknown
        /// link_id is only logged.
        /// </summary>
        void GenerateLink(TemplateEntry entry, Entry param, bool inner)
        {
            var sb = entry.sb;

            var id = JsonUtils.JsonGetInt("link_id", param.AdminData);
            var multiple = JsonUtils.JsonGet<string>("multiple", param.AdminData, string.Empty);

            if (_templates.ContainsKey(id))
            {
                if (multiple == "on")
                {
                    var template = _templates[id];
                    var uname = template.TypeName;
                    var propertyName = VariableName(param.AdminLabel);
                    var name = "_" + propertyName;

                    entry.sb.AppendLine(Utils.F("public readonly List<int> {0} = new List<int>();", name));
                    entry.sb.AppendLine(Utils.F(@"public IEnumerable<{0}> {1} {{ get{{ foreach(var c in {2}) yield return global::Assets.Scripts.ServerData.ServerDataGenerator.GetFrom( {4} Storage.{3}, c, ""{2}"" ); }} }}", uname, propertyName, name, template.VarName, (entry.IsServerDataEntry && !inner) ? "this," : string.Empty));
                    entry.RefsValidators.Add(Utils.F("foreach(var c in {0}) if(!global::Assets.Scripts.ServerData.ServerDataGenerator.IsGetFromValid( Storage.{1}, c, \"{0}\" )) return false;", name, template.VarName));

                    var custom = GetCustomNew(template);
                    var createTypeName = custom != null ? custom : "new " + template.TypeName;
                    entry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", name));
                    entry.sbConstructor.AppendLine(Utils.F("g.Get( this.{0}, \"{1}\");", name, param.AdminLabel, createTypeName));
                    param.VariableTypeName = "List<int>";
                }
                else
                {
                    // A missing value_field or the value id means the link stores the target's id
                    // and resolves it through Storage.
                    var idField = JsonUtils.JsonGet<string>("value_field", param.AdminData, null);
                    if (idField == null || (idField != null && idField == "id"))
                    {
                        var template = _templates[id];
                        param.TypeName = template.TypeName;
                        
                            var propertyName = param.AdminLabel.CamelName();
                            var name = "_" + propertyName;
                            sb.AppendLine(Utils.F("readonly int {0};", name));
                        var mtn = MultipleTimeName(inner, template.VarName);
                        sb.AppendLine(Utils.F("public {0} {3} {{ get{{ return global::Assets.Scripts.ServerData.ServerDataGenerator.GetFrom( {5} Storage.{1}, {2}, \"{3}\" ); }} }}", param.TypeName, mtn, name, propertyName, entry.TypeName, (entry.IsServerDataEntry && !inner) ? "this," : string.Empty));
                            entry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", name));
                            entry.sbConstructor.AppendLine(Utils.F("g.Get(out this.{0}, \"{1}\", 0);", name, param.AdminLabel));
                            entry.RefsValidators.Add(Utils.F("if(!global::Assets.Scripts.ServerData.ServerDataGenerator.IsGetFromValid( Storage.{0}, {1}, \"{2}\" )) return false;", mtn, name, propertyName, entry.TypeName, (entry.IsServerDataEntry && !inner) ? "" : "this,"));
                        param.VariableTypeName = "int";
                    }
                    else
                    {
                        Entry paramField = _templates[id].GetParam(idField);
                        var name = VariableName(param.AdminLabel);
                        entry.sbCopyConstructor.AppendLine(Utils.F("this.{0} = other.{0};", name));

                        // export_id yes switches the getter to GetIdTitleText; a missing value
                        // gives the text NULL, which counts as no.
                        var export = JsonUtils.JsonGet<string>("export_id", param.AdminData, "NULL");
                        var exp = (export != null && export == "yes");

                        // When the linked field is already typed, its type is copied now and the
                        // field and its getter are emitted directly.
                        if (Utils.IsNonEmpty(paramField.TypeName))
                        {
                            param.TypeName = paramField.TypeName;
                            param.VariableTypeName = paramField.TypeName;
                            GenParam(name, param.TypeName, sb);
                            if(exp)
                                entry.sbConstructor.AppendLine(Utils.F("g.GetIdTitleText(out this.{0}, \"{1}\", {2});", name, param.AdminLabel, GetTypeDefaultValue(param.TypeName)));
                            else
                                entry.sbConstructor.AppendLine(Utils.F("g.Get(out this.{0}, \"{1}\", {2});", name, param.AdminLabel, GetTypeDefaultValue(param.TypeName)));
                        }
                        else
                        {
                            // The linked template may not have been generated yet, so the type is
                            // a ---N placeholder. The field declaration and the constructor line
                            // are deferred functions that read the field's type at render time.
                            if (string.IsNullOrEmpty(param.TypeName))
                            {
                                var idx = 0;
                                param.VariableTypeName = GenReplaceCounter(ref idx);
                                _replacers.Add(idx, () => paramField.TypeName);
                            }

                            GenParam(entry, param.AdminLabel, () => paramField.TypeName);
                            GenParamConstruct(entry, name, param.AdminLabel, () => GetTypeDefaultValue(paramField.TypeName), exp);
                        }
                    }
                }

            }
            else
            {
                Utils.Log("Unknown 'link'", id, param.AdminDataType, "in", param.AdminLabel, "of class", entry.Label);
            }
        }

        static string GetReplaceCounter(int counter)
        {
            // The tag format is --- followed by the number, so number 3 gives ---3.
            return "---" + counter;
        }

        /// <summary>
        /// Hands out the next number through counter and returns its tag; the first call gives 1
        /// and ---1.
        /// </summary>
        string GenReplaceCounter(ref int counter)
        {
            counter = _replaceCounter++;
            return GetReplaceCounter(counter);
        }

        /// <summary>
        /// Every registered tag found in the text is replaced by the current result of its
        /// function, which by now has the linked field's type.
        /// </summary>
        string ApplyReplacers(string text)
        {
            foreach (var k in _replacers)
            {
                var tag = GetReplaceCounter(k.Key);
                if (text.Contains(tag))
                    text = text.Replace(tag, k.Value());
            }
            return text;
        }

        /// <summary>
        /// Declares a public readonly field and returns the generated member name, so callers use
        /// the same name in their constructor lines.
        /// </summary>
        string GenParam(string name, string type, StringBuilderWithActions sb)
        {
            var nv = VariableName(name);
            sb.AppendLine("public readonly " + type + " " + nv + ";");
            return nv;
        }

        /// <summary>
        /// Deferred variant: the field's type is asked for only when the builder renders.
        /// </summary>
        void GenParam(TemplateEntry templateEntry, string name, Func<string> type)
        {
            var sb = templateEntry.sb;
            sb.AddAction(() =>
            {
                return Utils.F("public {0} {1};", type(), VariableName(name));
            });
        }

        /// <summary>
        /// Also deferred, so the default value passed to the getter matches the type resolved at
        /// render time.
        /// </summary>
        void GenParamConstruct(TemplateEntry templateEntry, string varName, string paramAdminLabel, Func<string> type, bool isExport = false)
        {
            var sbConstructor = templateEntry.sbConstructor;
            if (isExport)
                sbConstructor.AddAction(() => Utils.F("g.GetIdTitleText(out this.{0}, \"{1}\", {2});", varName, paramAdminLabel, type()));
            else
                sbConstructor.AddAction(() => Utils.F("g.Get(out this.{0}, \"{1}\", {2});", varName, paramAdminLabel, type()));
        }

        /// <summary>
        /// Example: the name color becomes CamelName of color plus E.
        /// </summary>
        static string EnumTypeName(string name)
        {
            return name.CamelName() + "E";
        }

        /// <summary>
        /// Each param is recorded with its admin id, label, title, data type and raw data, in
        /// dictionary order. Its C# type is filled in later by the generators.
        /// </summary>
        void ParseParams(TemplateEntry template, Dictionary<string, object> jsonParamsDict)
        {
            foreach (var jsonParam in jsonParamsDict.Values)
            {
                var jsonDict = (Dictionary<string, object>)jsonParam;
                var param = new Entry()
                {
                    AdminId = JsonUtils.JsonGetInt("id", jsonDict),
                    AdminLabel = JsonUtils.JsonGet<string>("label", jsonDict),
                    AdminTitle = JsonUtils.JsonGet<string>("title", jsonDict),
                    AdminDataType = JsonUtils.JsonGet<string>("datatype", jsonDict),
                    AdminData = jsonDict.ContainsKey("data") ? (Dictionary<string, object>)jsonDict["data"] : null,
                    IsSettings = IsSettings(template),
                };
                template.Params.Add(param);
            }
        }

        /// <summary>
        /// The class_names setting overrides the camel-cased label; for example,
        /// class_names=moneyTypes:Currency gives Currency.
        /// </summary>
        internal string TemplateTypeName(string label)
        {
            var classnames = FromSettingsSingle("class_names", label);
            return classnames != null ? classnames : label.CamelName();
        }

        /// <summary>
        /// Returns the text after "name:" from the first matching entry, or null when the setting
        /// or entry is missing or nothing follows the colon.
        /// </summary>
        internal string FromSettingsSingle(string propName, string name)
        {
            string entries = string.Empty;
            if (_settings.TryGetValue(propName, out entries))
            {
                var pair = name + ":";
                foreach (var p in entries.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pp = p.Trim();
                    if (pp.StartsWith(pair) && pp.Length > pair.Length)
                        return pp.Substring(pair.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// A key of zero or less means no link and counts as valid; any positive key must exist in
        /// dict.
        /// </summary>
        internal static bool IsGetFromValid<T>(Dictionary<int, T> dict, int key, string info) where T:ServerDataEntry
        {
            if (key <= 0)
                return true;
            T templ = null;
            if (!dict.TryGetValue(key, out templ))
                return false;
            return true;
        }

        /// <summary>
        /// A key of zero or less gives null. A positive key missing from dict throws, with info and
        /// the key in the message.
        /// </summary>
        internal static T GetFrom<T>(Dictionary<int, T> dict, int key, string info) where T:ServerDataEntry
        {
            if (key <= 0)
                return null;
            T templ = null;
            if (!dict.TryGetValue(key, out templ))
                throw new Exception(Utils.F("Can't GetFrom {0} with id {1}", info, key));
            return templ;
        }

        /// <summary>
        /// The caller argument is not used; this overload returns exactly what the three-argument
        /// GetFrom returns.
        /// </summary>
        internal static T GetFrom<T>(ServerDataEntry caller, Dictionary<int, T> dict, int key, string info) where T : ServerDataEntry
        {
            return GetFrom<T>(dict, key, info);
        }
    }
}
