/*
 * Base for pinch gesture handlers. While enabled, it subscribes to the pinch start, update and end
 * broadcasts and tracks IsPinching between start and end. The response to updates and the use of
 * the inertia settings are left to subclasses, which call the base overrides first.
 */
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    public class PinchBase : MonoBehaviour
    {
        /// <summary>
        /// Fraction of speed left after one second of coasting, used by subclasses for inertia.
        /// </summary>
        [SerializeField, Range(0f, 0.999f)] protected float _decelerationRate = 0.135f;
        
        [SerializeField, Range(0.1f, 20f)] protected float _pinchFactor = 1.0f;
        
        public bool IsPinching { get; private set; }

        private CompositeDisposable _subscriptions;
        
        protected virtual void OnEnable()
        {
            // Cleared on enable so a pinch cut off by disabling does not stay active.
            IsPinching = false;
            _subscriptions = new CompositeDisposable
                             {
                                 CommandsStreams.Main.Subscribe("TouchPinchBroadcaster.eventPinchStart", new Callback(OnPinchStart)),
                                 CommandsStreams.Main.Subscribe("TouchPinchBroadcaster.eventPinchEnd", new Callback(OnPinchEnd)),
                                 CommandsStreams.Main.Subscribe<float>("TouchPinchBroadcaster.eventPinchUpdate", new Callback<float>(OnPinchUpdate)),
                             };
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        protected virtual void OnPinchStart()
        {
            IsPinching = true;
        }

        protected virtual void OnPinchEnd()
        {
            IsPinching = false;
        }
        
        protected virtual void OnPinchUpdate(float pinchFactor)
        {
        }
    }
}
