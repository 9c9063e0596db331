// Stand-in for the OneLine inspector package's WeightAttribute: a field's share of the line width.
using System;
using UnityEngine;

namespace OneLine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class WeightAttribute : PropertyAttribute
    {
        public WeightAttribute(float weight)
        {
        }
    }
}
