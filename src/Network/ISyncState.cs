/*
 * Declares network sync state with dirty tracking through IsDirty and UnsetDirty and paired
 * Subscribe and Unsubscribe calls. Serialize takes a NetworkWriter and a uint flag, but
 * Deserialize takes only a NetworkReader.
 */
using UnityEngine.Networking;

namespace Network
{
    public interface ISyncState 
    {
        short GetMsgType();

        void LoadAllFields();

        void Sync();

        void UnsetDirty();

        bool IsDirty();

        /// <summary>
        /// The uint flag fits bit masks such as the UnitStateFlags constants.
        /// </summary>
        void Serialize(NetworkWriter writer, uint flag);

        void Deserialize(NetworkReader reader);

        void SyncUpdateLogic();

        void Subscribe();

        void Unsubscribe();
    }
}
