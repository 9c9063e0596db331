// The editor's persistent onClick call of a prefab's button: a method of a component in the same copy, by name.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class PersistentClick : MonoBehaviour
    {
        public Component Target;
        public string Method;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => Target.GetType().GetMethod(Method, System.Type.EmptyTypes).Invoke(Target, null));
        }
    }
}
