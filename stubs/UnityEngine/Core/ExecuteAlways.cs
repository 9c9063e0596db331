// Stand-in for the engine's UnityEngine.ExecuteAlways attribute.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExecuteAlways : Attribute
    {
    }
}
