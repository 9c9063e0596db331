// Stand-in for the engine's UnityEngine.AndroidJavaClass: a Java class that is never there.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
