// Stand-in for Lunar Mobile Console's CVarContainerAttribute: marks a class whose static CVars the console lists.
using System;

namespace LunarConsolePlugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CVarContainerAttribute : Attribute
    {
    }
}
