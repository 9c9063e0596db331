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

        // The Java side calls the interface method of that name.
        internal void Invoke(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
            method.Invoke(this, args);
        }
    }
}
