// Stand-in for the engine's UnityEngine.AndroidJavaProxy: a C# object a Java interface would call by method name.
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface) : this(new AndroidJavaClass(javaInterface))
        {
        }

        public AndroidJavaProxy(AndroidJavaClass javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            object[] callArgs = args ?? new object[0];
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name == methodName && method.GetParameters().Length == callArgs.Length)
                {
                    method.Invoke(this, callArgs);
                    return null;
                }
            }
            return null;
        }
    }
}
