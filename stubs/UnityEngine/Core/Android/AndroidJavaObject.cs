// Stand-in for the engine's UnityEngine.AndroidJavaObject: no Java VM; calls return defaults but for the phone's answers the game waits for and its display's density.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
        }

        // A sign-in never signs in but answers through the callback passed last: not logged in, a login cancelled.
        public void Call(string methodName, params object[] args)
        {
            AndroidJavaProxy callback = args.Length > 0 ? args[args.Length - 1] as AndroidJavaProxy : null;
            if (callback == null)
            {
                return;
            }
            switch (methodName)
            {
                case "isLoggedInAsync":
                    callback.Invoke("onResult", false);
                    break;
                case "login":
                    callback.Invoke("onError", null, new AndroidJavaObject("java.lang.Exception"));
                    break;
            }
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Default<ReturnType>();
        }

        // The phone has notifications on.
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            if (methodName == "areNotificationsEnabled")
            {
                return (ReturnType)(object)true;
            }
            return Default<ReturnType>();
        }

        // The display's metrics have the screen's density.
        public FieldType Get<FieldType>(string fieldName)
        {
            if (_className == "android.util.DisplayMetrics" && (fieldName == "xdpi" || fieldName == "ydpi"))
            {
                return (FieldType)(object)Screen.dpi;
            }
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
