// Stand-in for Lunar Mobile Console's CRegistry: the console's registered actions and variables.
using System.Collections.Generic;
using LunarConsolePlugin;

namespace LunarConsolePluginInternal
{
    public class CRegistry
    {
        public readonly List<CAction> Actions = new List<CAction>();
        public readonly List<CVar> Variables = new List<CVar>();
    }
}
