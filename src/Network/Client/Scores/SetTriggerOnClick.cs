/*
 * Fires the serialized trigger on the serialized Animator whenever OnClick runs; the call comes
 * from the scene, not from code.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Network.Client.Scores
{
    public class SetTriggerOnClick : MonoBehaviour
    {
        [SerializeField]
        string _triggerName;
        [SerializeField]
        private Animator _animator;

        [UsedImplicitly] // Used in the scene
        public void OnClick()
        {
            _animator.SetTrigger(_triggerName);
        }
    }
}
