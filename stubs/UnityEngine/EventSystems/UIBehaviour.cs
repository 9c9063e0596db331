// Stand-in for the engine's UnityEngine.EventSystems.UIBehaviour: the base of the UI components with overridable messages.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Lacks Unity's OnBeforeTransformParentChanged, OnCanvasGroupChanged and
    /// OnCanvasHierarchyChanged hooks.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        protected virtual void OnTransformParentChanged()
        {
        }

        protected virtual void OnDidApplyAnimationProperties()
        {
        }

        public bool IsDestroyed()
        {
            return this == null;
        }
    }
}
