using System;

namespace UI.Screens.Common
{
    /// <summary>
    /// Marks a method or event key used from outside the code (a prefab, an animation event); Caller
    /// and Place say from where.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true)]
    public class CalledFromAttribute : Attribute
    {
        public CalledFromAttribute(Type caller, string place)
        {
            Caller = caller;
            Place = place;
        }

        public Type Caller { get; private set; }
        public string Place { get; private set; }
    }
}
