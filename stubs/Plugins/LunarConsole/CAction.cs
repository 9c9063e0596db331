// Stand-in for Lunar Mobile Console's CAction: a named console action.
using System;

namespace LunarConsolePluginInternal
{
    public class CAction
    {
        public CAction(int id, string name, Delegate actionDelegate)
        {
            Id = id;
            Name = name;
            ActionDelegate = actionDelegate;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public Delegate ActionDelegate { get; private set; }
    }
}
