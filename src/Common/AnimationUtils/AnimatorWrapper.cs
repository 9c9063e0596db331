/*
 * Keeps Animator parameter values in reactive values keyed by name, so callers can set them at any
 * time, even before the Animator is ready or while this component is disabled. On enable, a
 * coroutine waits for the animator, then creates entries for its bool, int and trigger parameters,
 * keeping any values set earlier. It subscribes each entry so changes reach the animator. Writes
 * are held back until _initialized turns true after all subscriptions exist, and at that moment
 * the stored values are replayed. On disable the subscriptions are dropped and stored triggers go
 * back to false.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Common.AnimationUtils
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorWrapper : MonoBehaviour, IAnimator
    {
        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Holds the subscriptions for one enabled period; Initialize creates it and OnDisable
        /// disposes it.
        /// </summary>
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// False until InitializeRoutine has subscribed every parameter, and set back to false on
        /// each enable and disable.
        /// </summary>
        private readonly UnityBehavior<bool> _initialized = new UnityBehavior<bool>(false);

        private readonly Dictionary<string, UnityBehavior<bool>> _reactiveBoolValues = new Dictionary<string, UnityBehavior<bool>>();
        private readonly Dictionary<string, UnityBehavior<int>> _reactiveIntValues = new Dictionary<string, UnityBehavior<int>>();
        /// <summary>
        /// Triggers are stored as bools: true means SetTrigger on the animator, false means
        /// ResetTrigger.
        /// </summary>
        private readonly Dictionary<string, UnityBehavior<bool>> _reactiveTriggerValues = new Dictionary<string, UnityBehavior<bool>>();


        public void SetBool(string key, bool value)
        {
            UnityBehavior<bool> reactiveValue;
            // A new key takes value as its initial value and needs no OnNext; for example,
            // SetBool("Run", true) before enable stores true, and InitializeRoutine later keeps it
            // instead of the parameter's default.
            if (!TryInitializeReactiveValue(key, _reactiveBoolValues, value, out reactiveValue))
            {
                reactiveValue.OnNext(value);
            }
        }

        public void SetInteger(string key, int value)
        {
            UnityBehavior<int> reactiveValue;
            if (!TryInitializeReactiveValue(key, _reactiveIntValues, value, out reactiveValue))
            {
                reactiveValue.OnNext(value);
            }
        }

        public void SetTrigger(string key)
        {
            SetTrigger(key, true);
        }

        public void ResetTrigger(string key)
        {
            SetTrigger(key, false);
        }

        private void SetTrigger(string key, bool value)
        {
            UnityBehavior<bool> reactiveValue;
            if (!TryInitializeReactiveValue(key, _reactiveTriggerValues, value, out reactiveValue))
            {
                reactiveValue.OnNext(value);
            }
        }


        private void OnEnable()
        {
            Initialize();
        }

        private void OnDisable()
        {
            // Values stay in the dictionaries after disable, so the next enable replays the latest
            // values to the animator. Triggers already written to the animator are cleared so they
            // do not fire again.
            Utils.DisposeAndSetNull(ref _subscriptions);
            if (_initialized.CurrentValue)
            {
                foreach (var triggerValue in _reactiveTriggerValues.Values)
                {
                    triggerValue.OnNext(false);
                }
            }
            _initialized.OnNext(false);
        }

        private void Initialize()
        {
            _subscriptions = new CompositeDisposable();

            _initialized.OnNext(false);
            // A coroutine is needed because the Animator may not be initialized yet in OnEnable;
            // the custom yield instruction holds it until it is.
            StartCoroutine(InitializeRoutine());
        }

        private IEnumerator InitializeRoutine()
        {
            yield return new WaitForAnimatorInitialized(_animator);
            // Emits only when _initialized next becomes true, which happens after the loop, so no
            // subscription writes to the animator while parameters are still being wired.
            var initializedInternal = _initialized.First(initialized => initialized);

            foreach (var parameter in _animator.parameters)
            {
                string key = parameter.name;
                // Only Bool, Int and Trigger parameters are mirrored; Float parameters are
                // skipped, and keys set through this class that match no parameter are stored but
                // never reach the animator.
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Bool:
                        UnityBehavior<bool> boolReactiveValue;
                        // A key a caller already set keeps the caller's value rather than
                        // parameter.defaultBool; the same holds for ints and triggers.
                        TryInitializeReactiveValue(key, _reactiveBoolValues, parameter.defaultBool, out boolReactiveValue);
                        Subscribe(initializedInternal, key, boolReactiveValue, SetBoolInternal);
                        break;
                    case AnimatorControllerParameterType.Int:
                        UnityBehavior<int> intReactiveValue;
                        TryInitializeReactiveValue(key, _reactiveIntValues, parameter.defaultInt, out intReactiveValue);
                        Subscribe(initializedInternal, key, intReactiveValue, SetIntegerInternal);
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        UnityBehavior<bool> triggerReactiveValue;
                        TryInitializeReactiveValue(key, _reactiveTriggerValues, false, out triggerReactiveValue);
                        Subscribe(initializedInternal, key, triggerReactiveValue, SetTriggerInternal);
                        break;
                }
            }

            // Turning true makes every CombineLatest emit its current value, so all stored values
            // are written to the animator in one pass.
            _initialized.OnNext(true);
        }

        private void SetBoolInternal(string key, bool value)
        {
            _animator.SetBool(key, value);
        }

        private void SetIntegerInternal(string key, int value)
        {
            _animator.SetInteger(key, value);
        }

        private void SetTriggerInternal(string key, bool value)
        {
            // A stored true stays set in the animator until ResetTrigger stores false.
            if (value)
            {
                _animator.SetTrigger(key);
            }
            else
            {
                _animator.ResetTrigger(key);
            }
        }

        private bool TryInitializeReactiveValue<T>(
            string key, Dictionary<string, UnityBehavior<T>> reactiveValuesCollection,
            T defaultValue, out UnityBehavior<T> reactiveValue) where T : System.IComparable
        {
            // The result is true only when a new entry was created here, which tells the setters
            // whether they still need to push the value.
            var isInitializingNow = !reactiveValuesCollection.TryGetValue(key, out reactiveValue);
            if (isInitializingNow)
            {
                reactiveValue = new UnityBehavior<T>(defaultValue);
                reactiveValuesCollection[key] = reactiveValue;
            }

            return isInitializingNow;
        }

        private void Subscribe<T>(
            IUnityObservable<bool> initialized, string key, UnityBehavior<T> reactiveValue,
            System.Action<string, T> setValue) where T : System.IComparable
        {
            // Once both sources have produced a value, CombineLatest emits the latest parameter
            // value whenever either one changes; the selector drops the flag itself.
            _subscriptions.Add(initialized.CombineLatest(reactiveValue, (_, value) => value)
                .Subscribe(value =>
                {
                    // Writes are skipped whenever _initialized has been set back to false.
                    if (_initialized.CurrentValue)
                    {
                        setValue(key, value);
                    }
                }));
        }

        private sealed class WaitForAnimatorInitialized : CustomYieldInstruction
        {
            private readonly Animator _animator;

            public WaitForAnimatorInitialized(Animator animator)
            {
                _animator = animator;
            }


            public override bool keepWaiting
            {
                // Unity checks this every frame while the coroutine yields the instruction, and
                // the coroutine resumes once the animator reports it is initialized.
                get { return _animator.isInitialized == false; }
            }
        }

    }
}
