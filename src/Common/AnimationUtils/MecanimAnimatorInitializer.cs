/*
 * Collects named bool, int and float animator parameters and writes them to the Animator on the
 * same object. Callers add values through the three setter properties. The values are applied when
 * the component becomes enabled, or on demand through ApplyParameters while it is active. Because
 * OnDisable clears the initialized flag, every re-enable writes all stored values again.
 */
using System.Collections.Generic;

using Assets.Scripts.Common;
using Yarx;
using UnityEngine;

namespace Common.AnimationUtils
{
    public class MecanimAnimatorInitializer : MonoBehaviour
    {
        private bool _initialized;

        private readonly BoolParametersSetter _boolParameters = new BoolParametersSetter();
        private readonly IntParametersSetter _intParameters = new IntParametersSetter();
        private readonly FloatParametersSetter _floatParameters = new FloatParametersSetter();

        public BoolParametersSetter BoolParameters
        {
            get { return _boolParameters; }
        }

        public IntParametersSetter IntParameters
        {
            get { return _intParameters; }
        }

        public FloatParametersSetter FloatParameters
        {
            get { return _floatParameters; }
        }

        private void OnEnable()
        {
            // The flag skips a second apply only when OnEnable runs again without an OnDisable in
            // between.
            if (_initialized)
            {
                return;
            }

            ApplyImmediate();
        }

        private void OnDisable()
        {
            _initialized = false;
        }

        public void ApplyParameters()
        {
            // Values added while inactive are not lost: they stay stored and are written on the
            // next OnEnable.
            if (!isActiveAndEnabled)
            {
                return;
            }

            ApplyImmediate();
        }

        private void ApplyImmediate()
        {
            var animator = GetComponent<Animator>();

            _boolParameters.SetParameters(animator);
            _intParameters.SetParameters(animator);
            _floatParameters.SetParameters(animator);

            _initialized = true;
        }

        /// <summary>
        /// Keeps one value per parameter name; subclasses supply the type-specific Animator write.
        /// </summary>
        public abstract class AnimatorParametersSetter<T>
        {
            private readonly Dictionary<string, T> _parameters = new Dictionary<string, T>();

            protected abstract void SetParameter(Animator animator, string name, T value);

            public void Add(string name, T value)
            {
                // Indexer assignment lets Add overwrite instead of throwing: Add("Speed", 1)
                // followed by Add("Speed", 2) keeps 2.
                _parameters[name] = value;
            }

            public void SetParameters(Animator animator)
            {
                foreach (var key in _parameters.Keys)
                {
                    SetParameter(animator, key, _parameters[key]);
                    // Each write is logged with the Animator as context object, so selecting the
                    // log entry in the editor highlights it.
                    Debug.Log(Utils.F("[Animator: {0}]::{{{1}}} = {2}", animator.name, key, _parameters[key]), animator);
                }
            }
        }

        public sealed class BoolParametersSetter : AnimatorParametersSetter<bool>
        {
            protected override void SetParameter(Animator animator, string name, bool value)
            {
                animator.SetBool(name, value);
            }
        }

        public sealed class IntParametersSetter : AnimatorParametersSetter<int>
        {
            protected override void SetParameter(Animator animator, string name, int value)
            {
                animator.SetInteger(name, value);
            }
        }

        public sealed class FloatParametersSetter : AnimatorParametersSetter<float>
        {
            protected override void SetParameter(Animator animator, string name, float value)
            {
                animator.SetFloat(name, value);
            }
        }
    }
}
