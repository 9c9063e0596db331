/*
 * Holds one template's metadata, its parameter list and a set of text builders, and derives its
 * names and kind by asking the ServerDataGenerator passed to the constructor. The builders are
 * StringBuilderWithActions, so text queued through AddAction is inserted only when each builder is
 * turned into a string.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;


namespace Assets.Scripts.ServerData
{
    internal class TemplateEntry
    {
        private ServerDataGenerator _generator;
        internal int Id;
        internal string Label;
        internal string Title;
        internal string FileName;
        internal string ArrayOfChoices;
        internal bool IsCustom;
        internal bool IsJBTemplate;
        internal bool IsCustomEnum;
        private string _typeName;
        internal readonly List<Entry> Params = new List<Entry>();
        internal readonly StringBuilderWithActions sb = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbCustom = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbConstructor = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbConstructorWithParams = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbCopyConstructor = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbSave = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbLoad = new StringBuilderWithActions();

        internal List<string> RefsValidators = new List<string>();

        internal TemplateEntry(ServerDataGenerator gen)
        {
            _generator = gen;
        }

        public string CustomEnumClassName
        {
            get
            {
                return _generator.GetJBClassName(Label).CamelName();
            }
        }
        internal bool IsServerDataEntry
        {
            get
            {
                // Counts as a server data entry only when the generator includes it in storage and
                // it is neither settings, custom nor a JB template.
                return _generator.IsIncludeTemplateInStorage(this) && !_generator.IsSettings(this) && !IsCustom && !IsJBTemplate;
            }
        }

        internal bool IsHasMinMaxVersion
        {
            get
            {
                // Matches the same minVersion and maxVersion keys that StorageBase reads when
                // filtering by version.
                return Params.Find(x => x.AdminLabel == "minVersion" || x.AdminLabel == "maxVersion") != null;
            }
        }

        internal string VarName
        {
            get
            {
                string varName = TypeName;
                // Plural form: "Skill" becomes "Skills", while settings templates and names
                // already ending in 's' stay as they are.
                if (!_generator.IsSettings(this) && varName.LastChar() != 's')
                {
                    varName += "s";
                }
                return varName;
            }
        }
        internal string TypeName
        {
            get
            {
                // Computed once from Label and cached, so a later change to Label does not alter
                // it.
                if (_typeName == null) _typeName = _generator.TemplateTypeName(Label);
                return _typeName;
            }
        }
        internal Entry GetParam(string name)
        {
            // First parameter with that AdminLabel, or null if there is none.
            return Params.Find(a => a.AdminLabel == name);
        }
    }
}
