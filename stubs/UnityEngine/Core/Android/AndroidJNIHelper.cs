// Stand-in for the engine's UnityEngine.AndroidJNIHelper: no Java VM, conversions give empty values.
using System;

namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }

        public static IntPtr ConvertToJNIArray(Array array)
        {
            return IntPtr.Zero;
        }

        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            return default(ArrayType);
        }
    }
}
