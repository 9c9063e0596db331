// Stand-in for the engine's message dispatch: finds Awake, Update, ... by name with reflection and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

        // All methods of that name, the most derived first.
        private static MethodInfo[] Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo[] methods;
            if (s_cache.TryGetValue(key, out methods))
            {
                return methods;
            }
            List<MethodInfo> found = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(Flags))
                {
                    if (method.Name == name && !method.IsGenericMethodDefinition)
                    {
                        found.Add(method);
                    }
                }
            }
            methods = found.ToArray();
            s_cache[key] = methods;
            return methods;
        }

        // Calls a message without arguments; a Start or other message that returns IEnumerator runs as a coroutine.
        public static bool Call(object target, string name)
        {
            foreach (MethodInfo method in Find(target.GetType(), name))
            {
                if (method.GetParameters().Length == 0)
                {
                    Invoke(target, method, null);
                    return true;
                }
            }
            return false;
        }

        // SendMessage form: a method with one parameter that takes the value, or with none.
        public static bool Call(object target, string name, object value, bool hasValue)
        {
            MethodInfo withoutArgs = null;
            foreach (MethodInfo method in Find(target.GetType(), name))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 1 && hasValue && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
                {
                    Invoke(target, method, new[] { value });
                    return true;
                }
                if (parameters.Length == 1 && !hasValue && parameters[0].IsOptional)
                {
                    Invoke(target, method, new[] { parameters[0].DefaultValue });
                    return true;
                }
                if (parameters.Length == 0 && withoutArgs == null)
                {
                    withoutArgs = method;
                }
            }
            if (withoutArgs != null)
            {
                Invoke(target, withoutArgs, null);
                return true;
            }
            return false;
        }

        private static void Invoke(object target, MethodInfo method, object[] args)
        {
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (routine != null && behaviour != null)
            {
                behaviour.StartCoroutine(routine);
            }
        }
    }
}
