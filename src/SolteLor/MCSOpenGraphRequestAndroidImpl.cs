/*
 * Wraps a Java MCSOpenGraphRequest object so C# code can read and change it through JNI. The Java
 * object is either created fresh or adopted from an existing reference, and every member works on
 * it directly with nothing cached. Action and Namespace live on the C# MCSOpenGraphRequest: Sync
 * pulls them from the Java fields, and ToJavaObject pushes them back before the object goes to
 * Java. Parameters exist only on the Java side and are reached through PutParam and GetParams.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SolteLor
{
    public class MCSOpenGraphRequestAndroidImpl : MCSOpenGraphRequestImpl
    {
        AndroidJavaObject _javaObject;

        public MCSOpenGraphRequestAndroidImpl()
        {
            _javaObject = new AndroidJavaObject("com.my.soltelor.MCSOpenGraphRequest");
        }

        public MCSOpenGraphRequestAndroidImpl(AndroidJavaObject request)
        {
            _javaObject = request;
        }

        public override Dictionary<string, string> GetParams()
        {
            // Returns null, not an empty dictionary, when no Java object is held, so callers must
            // handle both cases.
            if (_javaObject == null) return null;
            Dictionary<string, string> result = new Dictionary<string, string>();
            AndroidJavaObject hashMap = _javaObject.Call<AndroidJavaObject>("getParams");
            AndroidJavaObject entrySet = hashMap.Call<AndroidJavaObject>("entrySet");
            // An entry set has no index access, so it is copied into a java.util.ArrayList that
            // size and get can walk by position.
            AndroidJavaObject objArray = new AndroidJavaObject("java.util.ArrayList", entrySet);
            int size = objArray.Call<int>("size");
            for (int i = 0; i < size; i++)
            {
                AndroidJavaObject entry = objArray.Call<AndroidJavaObject>("get", i);
                string key = entry.Call<string>("getKey");
                string value = entry.Call<string>("getValue");
                // Keys come from one Java map and so are distinct, which keeps Add from throwing
                // on a repeated key.
                result.Add(key, value);
            }
            return result;
        }

        public override string GetRequestId()
        {
            if (_javaObject == null) return string.Empty;
            return _javaObject.Call<string>("getRequestId");
        }

        public override void PutParam(string key, string value)
        {
            if (_javaObject == null) return;
            _javaObject.Call("putParam", key, value);
        }

        public override void Sync(MCSOpenGraphRequest request)
        {
            request.Action = _javaObject.Get<string>("action");
            request.Namespace = _javaObject.Get<string>("namespace");
        }

        public override string ToString()
        {
            if (_javaObject == null) return string.Empty;
            return _javaObject.Call<string>("toString");
        }

        /// <summary>
        /// Overwrites the Java action and namespace fields with the C# values and returns the same
        /// wrapped object, not a copy.
        /// </summary>
        public AndroidJavaObject ToJavaObject(MCSOpenGraphRequest request)
        {
            _javaObject.Set<string>("action", request.Action);
            _javaObject.Set<string>("namespace", request.Namespace);
            return _javaObject;
        }
    }
}
