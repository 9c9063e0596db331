// Stand-in for the engine's UnityEngine.AndroidJavaObject: there is no Java VM, so calls do nothing and return defaults.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Default<ReturnType>();
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Default<ReturnType>();
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return Default<FieldType>();
        }

        public void Set<FieldType>(string fieldName, FieldType val)
        {
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Default<FieldType>();
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        // A Java object result is an empty object, so chained calls do nothing too.
        private static T Default<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(string.Empty);
            }
            if (typeof(T) == typeof(AndroidJavaClass))
            {
                return (T)(object)new AndroidJavaClass(string.Empty);
            }
            return default(T);
        }

        public void Dispose()
        {
        }
    }
}
