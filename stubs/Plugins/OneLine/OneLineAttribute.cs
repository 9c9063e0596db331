// Stand-in for the OneLine inspector package's OneLineAttribute: draws a field on one inspector line.
using System;
using UnityEngine;

namespace OneLine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class OneLineAttribute : PropertyAttribute
    {
    }
}
