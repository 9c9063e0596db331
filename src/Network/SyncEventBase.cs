using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Base of the unit events: the owner is the net id of the unit the event runs on.
    /// </summary>
    public abstract class SyncEventBase : ISyncEvent
    {
        protected SyncEventBase()
        {
        }

        public uint NetUnitId { get; set; }

        public abstract SyncEventType GetEventType();

        public uint GetOwner()
        {
            return NetUnitId;
        }

        public void SetOwner(uint netUnitId)
        {
            NetUnitId = netUnitId;
        }

        public abstract void Run(Unit unit);

        public abstract void Reset();

        public abstract void Deserialize(NetworkReader reader);

        public abstract void Serialize(NetworkWriter writer);
    }
}
