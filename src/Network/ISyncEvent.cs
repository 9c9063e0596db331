/*
 * Serializable network event with a type and owner id, run against a Unit, resettable.
 */
using Network;

namespace Network
{
    public interface ISyncEvent : Serializable
    {
        SyncEventType GetEventType();

        uint GetOwner();

        void Run(Unit unit);

        void SetOwner(uint netUnitId);

        void Reset();
    }
}
