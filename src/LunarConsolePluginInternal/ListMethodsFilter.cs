/*
 * Predicate delegate types, one over reflected methods and one over types.
 */
using System;
using System.Reflection;

namespace LunarConsolePluginInternal
{
    public delegate bool ListMethodsFilter(MethodInfo method);
    public delegate bool ReflectionTypeFilter(Type type);
}
