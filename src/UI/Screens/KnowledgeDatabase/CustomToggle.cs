/*
 * Turns a Button into a two-state toggle. Each click flips Value, drives the animator's
 * "isExpanded" bool, and publishes the new value through OnValueChanged. Setting Value directly
 * updates the animator but publishes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.KnowledgeDatabase
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(NonDrawingGraphic))]
    public class CustomToggle : MonoBehaviour
    {
        private const string ANIMATOR_PARAMETER_KEY_FOLDOUT = "isExpanded";

        [SerializeField]
        private Button _button;

        [SerializeField]
        private Animator _animator;
        
        
        private bool _value;

        private Yarx.Subjects.UnitySubject<bool> _onValueChangedSubject = new Yarx.Subjects.UnitySubject<bool>();

        public Yarx.Subjects.IUnityObservable<bool> OnValueChanged
        {
            get { return _onValueChangedSubject; }
        }

        public bool Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetAnimatorState(value);
            }
        }

        /// <summary>
        /// The listener is added on enable and removed on disable, so repeated enable cycles never
        /// register OnClick twice.
        /// </summary>
        private void OnEnable()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            Value = !Value;
            _onValueChangedSubject.OnNext(Value);
        }

        void SetAnimatorState(bool value)
        {
            _animator.SetBool(ANIMATOR_PARAMETER_KEY_FOLDOUT, value);
        }
    }
}
