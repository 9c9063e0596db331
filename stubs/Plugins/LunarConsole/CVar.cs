// Stand-in for Lunar Mobile Console's CVar: a named console variable holding its value.
namespace LunarConsolePlugin
{
    public class CVar
    {
        public CVar(string name, string defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        public CVar(string name, bool defaultValue)
            : this(name, defaultValue ? "1" : "0")
        {
        }

        public string Name { get; private set; }
        public string DefaultValue { get; private set; }
        public string Value { get; set; }
    }
}
