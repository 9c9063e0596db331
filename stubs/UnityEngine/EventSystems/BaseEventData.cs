// Stand-in for the engine's UnityEngine.EventSystems.BaseEventData: the data handed to event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;
        private bool _used;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public virtual void Reset()
        {
            _used = false;
        }
    }
}
