// Stand-in for the engine's UnityEngine.SelectionBaseAttribute.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SelectionBaseAttribute : Attribute
    {
    }
}
