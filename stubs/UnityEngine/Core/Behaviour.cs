// Stand-in for the engine's UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool _enabled = true;

        internal bool _awoken;
        internal bool _enableCalled;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_destroyed || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _enableCalled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal void SetEnabledQuietly(bool value)
        {
            _enabled = value;
        }

        // Its GameObject is (now) active in the hierarchy: Awake once, then OnEnable when enabled.
        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                OnEngineAwake();
                if (_destroyed || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (_enabled && !_enableCalled)
            {
                _enableCalled = true;
                OnEngineEnable();
            }
        }

        internal void Deactivate()
        {
            if (_enableCalled)
            {
                _enableCalled = false;
                OnEngineDisable();
            }
        }

        internal virtual void OnEngineAwake()
        {
        }

        internal virtual void OnEngineEnable()
        {
        }

        internal virtual void OnEngineDisable()
        {
        }

        internal virtual void OnEngineDestroyMessage()
        {
        }

        internal override void OnEngineDestroy()
        {
            Deactivate();
            if (_awoken)
            {
                OnEngineDestroyMessage();
            }
        }
    }
}
