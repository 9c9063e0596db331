// The editor's persistent onClick call of a prefab's button (or onValueChanged call of its toggle): a method of a component
// in the same copy, by name, with the object argument the editor gave it, if any.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class PersistentClick : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public Object Argument;

        private void Awake()
        {
            UnityEngine.Events.UnityAction call = () => Target.GetType().GetMethod(Method, Argument == null ? System.Type.EmptyTypes : new[] { Argument.GetType() }).Invoke(Target, Argument == null ? null : new object[] { Argument });
            if (GetComponent<Toggle>() != null)
            {
                GetComponent<Toggle>().onValueChanged.AddListener(isOn => call());
            }
            else
            {
                GetComponent<Button>().onClick.AddListener(call);
            }
        }
    }
}
