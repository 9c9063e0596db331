// The editor's persistent onClick call of a prefab's button (or onValueChanged call of its toggle or input field): a method
// of a component in the same copy, by name, with the object argument the editor gave it, if any.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class PersistentClick : MonoBehaviour, ISerializationCallbackReceiver
    {
        public Component Target;
        public string Method;
        public Object Argument;
        // Or the number it gave it (a tab's index).
        public int? Number;
        private bool _wired;

        // An input field's call is there as the prefab's copy loads, before any script of the copy wakes (its screen's
        // OnEnable changes the field); the other calls come as the object wakes.
        public void OnAfterDeserialize()
        {
            if (GetComponent<InputField>() != null)
            {
                Awake();
            }
        }

        public void OnBeforeSerialize()
        {
        }

        private void Awake()
        {
            if (_wired)
            {
                return;
            }
            _wired = true;
            UnityEngine.Events.UnityAction call = () =>
            {
                object argument = Number ?? (object)Argument;
                // As the engine's call is a delegate, a method's exception reaches the input as it was thrown.
                Target.GetType().GetMethod(Method, argument == null ? System.Type.EmptyTypes : new[] { argument.GetType() })
                    .Invoke(Target, System.Reflection.BindingFlags.DoNotWrapExceptions, null, argument == null ? null : new[] { argument }, null);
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
