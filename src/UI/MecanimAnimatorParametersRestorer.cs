/*
 * Snapshots the bool, int and float parameters of the Animator on the same object when SaveState
 * is called, and writes them back each time the object is enabled. A Caretaker holds the latest
 * Memento, keyed by parameter name hash. Before the first SaveState nothing is restored, and each
 * SaveState replaces the previous snapshot.
 */
namespace UI
{
    using System.Collections.Generic;

    using UnityEngine;

    public class MecanimAnimatorParametersRestorer : MonoBehaviour
    {
        private readonly Caretaker _caretaker = new Caretaker();

        private void OnEnable()
        {
            if (this._caretaker.Memento != null)
            {
                this.SetMemento(this._caretaker.Memento);
            }
        }

        public void SaveState()
        {
            this._caretaker.Memento = this.CreateMemento();
        }

        private Memento CreateMemento()
        {
            // Reads whichever Animator is on this object at call time; restoring uses the same
            // lookup.
            return new Memento(this.GetComponent<Animator>());
        }

        private void SetMemento(Memento memento)
        {
            memento.Restore(this.GetComponent<Animator>());
        }

        private class Caretaker
        {
            public Memento Memento { get; set; }
        }

        private class Memento
        {
            /// <summary>
            /// Separate maps per type let Restore call the matching setter for each hash.
            /// </summary>
            private readonly Dictionary<int, bool> _boolValues = new Dictionary<int, bool>();
            private readonly Dictionary<int, int> _intValues = new Dictionary<int, int>();
            private readonly Dictionary<int, float> _floatValues = new Dictionary<int, float>();

            public Memento(Animator animator)
            {
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                {
                    // Trigger parameters match no case and are not saved.
                    switch (parameter.type)
                    {
                        case AnimatorControllerParameterType.Bool:
                            this._boolValues[parameter.nameHash] = animator.GetBool(parameter.nameHash);
                            break;
                        case AnimatorControllerParameterType.Int:
                            this._intValues[parameter.nameHash] = animator.GetInteger(parameter.nameHash);
                            break;
                        case AnimatorControllerParameterType.Float:
                            this._floatValues[parameter.nameHash] = animator.GetFloat(parameter.nameHash);
                            break;
                    }
                }
            }

            public void Restore(Animator animator)
            {
                foreach (var item in this._boolValues)
                {
                    animator.SetBool(item.Key, item.Value);
                }

                foreach (var item in this._intValues)
                {
                    animator.SetInteger(item.Key, item.Value);
                }

                foreach (var item in this._floatValues)
                {
                    animator.SetFloat(item.Key, item.Value);
                }
                // A zero-length update applies the restored values at once without advancing the
                // animation.
                animator.Update(0f);
            }
        }

    }   
}
