// Stand-in for Lunar Mobile Console's CVar: a named console variable with its default value; no console lists it.
namespace LunarConsolePlugin
{
    public class CVar
    {
        public CVar(string name, string defaultValue)
        {
        }

        public CVar(string name, bool defaultValue)
        {
        }
    }
}
