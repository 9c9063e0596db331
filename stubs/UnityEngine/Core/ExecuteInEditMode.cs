// Stand-in for the engine's UnityEngine.ExecuteInEditMode attribute.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
