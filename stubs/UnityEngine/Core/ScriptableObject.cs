// Stand-in for the engine's UnityEngine.ScriptableObject: a data object with Awake/OnEnable/OnDisable/OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        return CreateInstance(type);
                    }
                }
            }
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Enable();
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal void Enable()
        {
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            Messages.Call(this, "OnDisable");
            Messages.Call(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
