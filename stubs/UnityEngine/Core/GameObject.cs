// Stand-in for the engine's UnityEngine.GameObject: a list of components, activity and the scene it is in.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic]
        internal static GameObject s_adding;

        internal readonly List<Component> _components = new List<Component>();
        private Transform _transform;
        private bool _activeSelf = true;
        private string _tag = "Untagged";
        internal int _sceneHandle;
        internal bool _creating;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _sceneHandle = SceneManager.GetActiveScene().handle;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = (Transform)AddComponentInternal(rect ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                if (type != typeof(Transform) && type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed || _creating)
                {
                    return false;
                }
                Transform parent = _transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public string tag
        {
            get { return _tag; }
            // Any string is accepted here, whereas Unity throws when the tag is not defined in the
            // project's tag list.
            set { _tag = value; }
        }

        /// <summary>
        /// Any int is kept here, whereas Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get { return SceneManager.GetSceneByHandle(_sceneHandle); }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was && !now)
            {
                DeactivateTree();
            }
            else if (!was && now)
            {
                ActivateTree();
            }
        }

        [Obsolete("SetActiveRecursively() is obsolete. Use SetActive() instead.")]
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.SetActiveRecursively(state);
            }
            SetActive(state);
        }

        // Awake/OnEnable of its behaviours and of the active children, parents first.
        internal void ActivateTree()
        {
            foreach (Component component in _components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour._destroyed && behaviour._gameObject == this)
                {
                    behaviour.Activate();
                }
                if (!activeInHierarchy)
                {
                    return;
                }
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                if (child.gameObject._activeSelf && activeInHierarchy)
                {
                    child.gameObject.ActivateTree();
                }
            }
        }

        // OnDisable of its behaviours and of the active children; coroutines stop like the engine's.
        internal void DeactivateTree()
        {
            foreach (Component component in _components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    behaviour.Deactivate();
                }
                MonoBehaviour mono = component as MonoBehaviour;
                if (mono != null)
                {
                    mono.StopAllCoroutines();
                }
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    child.gameObject.DeactivateTree();
                }
            }
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                DeactivateTree();
            }
            DestroyTree();
            _transform.DetachFromParent();
        }

        private void DestroyTree()
        {
            foreach (Component component in _components.ToArray())
            {
                component.OnEngineDestroy();
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component component in _components)
            {
                component._destroyed = true;
            }
            _destroyed = true;
            EngineLoop.Unregister(this);
        }

        // Moves it and its children to another scene.
        internal void SetScene(int sceneHandle)
        {
            _sceneHandle = sceneHandle;
            foreach (Transform child in _transform._children)
            {
                child.gameObject.SetScene(sceneHandle);
            }
        }

        // A prefab placeholder: out of the scene and of the frame, like an asset.
        internal void MakeAsset()
        {
            EngineLoop.Unregister(this);
            _sceneHandle = 0;
            foreach (Transform child in _transform._children)
            {
                child.gameObject.MakeAsset();
            }
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
        }

        internal Component AddComponentInternal(Type componentType)
        {
            GameObject previous = s_adding;
            s_adding = this;
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            finally
            {
                s_adding = previous;
            }
            component._gameObject = this;
            _components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return ReplaceTransformWithRect();
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(require.m_Type0);
                AddRequired(require.m_Type1);
                AddRequired(require.m_Type2);
            }
            Component component = AddComponentInternal(componentType);
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        private void AddRequired(Type type)
        {
            if (type != null && !type.IsAbstract && !type.IsInterface && GetComponent(type) == null)
            {
                AddComponent(type);
            }
        }

        private RectTransform ReplaceTransformWithRect()
        {
            RectTransform rect = _transform as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            Transform old = _transform;
            rect = (RectTransform)AddComponentInternal(typeof(RectTransform));
            _components.Remove(rect);
            _components[_components.IndexOf(old)] = rect;
            rect.TakeHierarchyPlace(old);
            _transform = rect;
            old._destroyed = true;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component component in _components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
        }

        // Itself and its children depth first, inactive ones only when asked.
        private void CollectInChildren(Type type, bool includeInactive, List<Component> results, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component))
                {
                    results.Add(component);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in _transform._children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, results, firstOnly);
                if (firstOnly && results.Count > 0)
                {
                    return;
                }
            }
        }

        private void CollectInParent(Type type, bool includeInactive, List<Component> results, bool firstOnly)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go._components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        results.Add(component);
                        if (firstOnly)
                        {
                            return;
                        }
                    }
                }
            }
        }

        private static T[] Cast<T>(List<Component> components)
        {
            T[] result = new T[components.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)(object)components[i];
            }
            return result;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<Component> results = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, results, true);
            return results.Count > 0 ? (T)(object)results[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> results = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, results, false);
            return Cast<T>(results);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            List<Component> results = new List<Component>();
            CollectInParent(typeof(T), includeInactive, results, true);
            return results.Count > 0 ? (T)(object)results[0] : default(T);
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, false);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, true);
        }

        private void SendMessage(string methodName, object value, bool hasValue)
        {
            if (!SendToSelf(methodName, value, hasValue))
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // An engine message to the scripts of this object (when active), like OnTransformParentChanged.
        internal void SendEngineMessage(string methodName)
        {
            SendToSelf(methodName, null, false);
        }

        private bool SendToSelf(string methodName, object value, bool hasValue)
        {
            if (!activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component component in _components.ToArray())
            {
                if (component is MonoBehaviour && !component._destroyed && Messages.Call(component, methodName, value, hasValue))
                {
                    received = true;
                }
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            return EngineLoop.FindGameObject(name);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.GameObjects)
            {
                if (go._tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
