/*
 * Marks a class with a name string; AllowMultiple lets one class carry several such names.
 */
using System;

namespace UI.Screens {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PrefabNameAttribute : Attribute {
        public PrefabNameAttribute(string name) {
            Name = name;
        }

        private string Name {
            get;
            set;
        }
    }
}
