using System;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    /// <summary>
    /// Specifies the contract of the animator's parameter.
    /// </summary>
    /// <typeparam name="T">the type of the parameter</typeparam>
    public abstract class AnimatorParameter<T> : IAnimatorParameter
    {
        private Animator _animator;

        private int _nameHash;

        private T _value;

        protected AnimatorParameter(string name, T value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the animator.
        /// </summary>
        public Animator Animator
        {
            get { return _animator; }
            set
            {
                _animator = value;
                // If the parameter is missing, an error is logged and the hash is set to -1, which
                // makes later Value writes store the value without touching the animator. A null
                // animator throws here.
                if (!Array.Exists(_animator.parameters, parameter => parameter.name == Name))
                {
                    Debug.LogErrorFormat("Animator: {0} has no parameter: {1}", _animator.name, Name);
                    _nameHash = -1;
                    return;
                }

                // Assigning an animator immediately pushes the current Value into it, so the order
                // of construction and assignment does not matter.
                _nameHash = Array.Find(_animator.parameters, parameter => parameter.name == Name).nameHash;
                OnValueSet(_nameHash, Value);
            }
        }

        /// <summary>
        /// Gets or sets the animator parameter's value.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Before any animator is assigned, the value is only stored and is applied once
                // Animator is set.
                if (_animator != null && _nameHash != -1)
                {
                    OnValueSet(_nameHash, value);
                }
            }
        }

        protected abstract void OnValueSet(int nameHash, T value);
    }

    /// <summary>
    /// Specifies the integer animator's parameter.
    /// </summary>
    public sealed class AnimatorParameterInt : AnimatorParameter<int>
    {
        public AnimatorParameterInt(string name, int value) : base(name, value) {}

        protected override void OnValueSet(int nameHash, int value)
        {
            Animator.SetInteger(nameHash, value);
        }
    }

    /// <summary>
    /// Specifies the boolean animator's parameter.
    /// </summary>
    public sealed class AnimatorParameterBool : AnimatorParameter<bool>
    {
        protected override void OnValueSet(int nameHash, bool value)
        {
            Animator.SetBool(nameHash, value);
        }

        public AnimatorParameterBool(string name, bool value) : base(name, value) {}
    }

    /// <summary>
    /// Specifies the float animator's parameter.
    /// </summary>
    public sealed class AnimatorParameterFloat : AnimatorParameter<float>
    {
        public AnimatorParameterFloat(string name, float value) : base(name, value) {}

        protected override void OnValueSet(int nameHash, float value)
        {
            Animator.SetFloat(nameHash, value);
        }
    }
}
