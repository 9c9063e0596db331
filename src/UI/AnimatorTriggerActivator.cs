/*
 * Fires a configured Animator trigger each time a configured event appears on the main command
 * stream, listening only while the component is enabled.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorTriggerActivator : MonoBehaviour
    { 
        [SerializeField] private string _activationEvent;
        [SerializeField] private string _trigger;
        
        private CompositeDisposable _subscriptions;
        
        private Animator _animator;

        public void OnEnable()
        {
            _animator = GetComponent<Animator>();
            // The event name is read when the component is enabled, so changing it takes effect
            // only after the next re-enable.
            _subscriptions = new CompositeDisposable
                             {
                                 CommandsStreams.Main.Subscribe(_activationEvent, new Callback(OnActivate))
                             };
        }

        private void OnActivate()
        {
            _animator.SetTrigger(_trigger);
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
