using UnityEngine;

/// <summary>
/// Base of components that live once. Instance gives the one in the scene and creates a GameObject
/// carrying it, kept across scene loads, when there is none yet.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : class
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (HasInstance)
                return _instance;

            _instance = FindObjectOfType(typeof(T)) as T;

            if (_instance == null)
            {
                var holder = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(holder);
                _instance = holder.AddComponent(typeof(T)) as T;
            }

            return _instance;
        }
    }

    private static bool HasInstance
    {
        get { return _instance != null && !IsDestroyed(_instance); }
    }

    private static bool IsDestroyed(T instance)
    {
        // A destroyed component still exists as a C# object but compares equal to null.
        var unityObject = instance as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) && unityObject == null;
    }

    protected virtual void Awake()
    {
        if (!HasInstance)
        {
            _instance = this as T;
        }
    }

    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }
}
