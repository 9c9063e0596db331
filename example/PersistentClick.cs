// The editor's persistent onClick call of a prefab's button (or onValueChanged call of its toggle or input field): a method
// of a component in the same copy, by name, with the object argument the editor gave it, if any.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class PersistentClick : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public Object Argument;
        // Or the number it gave it (a tab's index).
        public int? Number;

        private void Awake()
        {
            UnityEngine.Events.UnityAction call = () =>
            {
                object argument = Number ?? (object)Argument;
                Target.GetType().GetMethod(Method, argument == null ? System.Type.EmptyTypes : new[] { argument.GetType() }).Invoke(Target, argument == null ? null : new[] { argument });
            };
            if (GetComponent<Toggle>() != null)
            {
                GetComponent<Toggle>().onValueChanged.AddListener(isOn => call());
            }
            else if (GetComponent<InputField>() != null)
            {
                GetComponent<InputField>().onValueChanged.AddListener(text => call());
            }
            else
            {
                GetComponent<Button>().onClick.AddListener(call);
            }
        }
    }
}
