/*
 * Presents a Java exception object to C# as a SolteLorExceptionImpl. The message, code and
 * description are each fetched from Java by a fresh JNI call on every read, and nothing is copied
 * when the wrapper is built.
 */
using UnityEngine;

namespace SolteLor
{
    public class SolteLorExceptionAndroidImpl : SolteLorExceptionImpl
    {
        AndroidJavaObject _androidJavaObject;

        public SolteLorExceptionAndroidImpl(AndroidJavaObject androidJavaObject)
        {
            _androidJavaObject = androidJavaObject;
        }

        public override string GetMessage()
        {
            return _androidJavaObject.Call<string>("getMessage");
        }

        public override int GetCode()
        {
            return _androidJavaObject.Call<int>("getCode");
        }

        public override string GetDescription()
        {
            return _androidJavaObject.Call<string>("getDescription");
        }
    }
}
