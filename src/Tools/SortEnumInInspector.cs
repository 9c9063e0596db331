/*
 * Field-only attribute storing the Type passed to its constructor, for a property drawer to read.
 */
using System;
using UnityEngine;


namespace Tools
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SortEnumInInspector : PropertyAttribute
    {
        public Type Type;
        public SortEnumInInspector(Type type)
        {
            Type = type;
        }
    }
}
