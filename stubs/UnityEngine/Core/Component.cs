// Stand-in for the engine's UnityEngine.Component: a part of a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public Component()
        {
            _gameObject = GameObject.s_adding;
        }

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject != null ? _gameObject.transform : null; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        internal override string GetObjectName()
        {
            return _gameObject != null ? _gameObject.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        public bool CompareTag(string tag)
        {
            return _gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            _gameObject.GetComponents(results);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            _gameObject.GetComponentsInChildren(results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            _gameObject.GetComponentsInChildren(includeInactive, result);
        }

        public void SendMessage(string methodName, object value)
        {
            _gameObject.SendMessage(methodName, value);
        }

        // Engine side: the component's part of a destruction (OnDisable/OnDestroy for behaviours).
        internal virtual void OnEngineDestroy()
        {
        }

        internal override void DestroyNow()
        {
            // A Transform is silently kept here, where Unity logs an error that destroying it is
            // not allowed.
            if (_destroyed || this is Transform)
            {
                return;
            }
            OnEngineDestroy();
            if (_gameObject != null)
            {
                _gameObject.RemoveComponent(this);
            }
            base.DestroyNow();
        }
    }
}
