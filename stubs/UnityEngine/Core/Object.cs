// Stand-in for the engine's UnityEngine.Object: names, ids, Destroy, Instantiate and the null test of destroyed objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int _instanceId = ++s_nextInstanceId;
        private string _name = string.Empty;

        internal bool _destroyed;
        internal bool _destroyQueued;

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetObjectName()
        {
            return _name;
        }

        internal virtual void SetObjectName(string value)
        {
            _name = value;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, other as Object);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsNullOrDestroyed(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = IsNullOrDestroyed(lhs);
            bool rhsNull = IsNullOrDestroyed(rhs);
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (lhsNull || rhsNull)
            {
                return false;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNullOrDestroyed(exists);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            obj.DestroyNow();
        }

        // Runs the destruction: the engine's end-of-frame work for one object.
        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null)
            {
                Component component = target as Component;
                if (component != null)
                {
                    go = component.gameObject;
                }
            }
            if (go != null)
            {
                go.transform.root.gameObject.SetScene(SceneManager.DontDestroyOnLoadHandle);
            }
        }

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object found in EngineLoop.FindObjects(type))
            {
                return found;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object found in EngineLoop.FindObjects(typeof(T)))
            {
                result.Add((T)found);
            }
            return result.ToArray();
        }
    }
}
