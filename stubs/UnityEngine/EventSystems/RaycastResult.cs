// Stand-in for the engine's UnityEngine.EventSystems.RaycastResult: one hit of an event raycast.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Holds only plain fields and a gameObject property, without Unity's isValid and Clear.
    /// </summary>
    public struct RaycastResult
    {
        private GameObject _gameObject;

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public GameObject gameObject
        {
            get { return _gameObject; }
            set { _gameObject = value; }
        }
    }
}
