/*
 * Tells clients to remove one networked object. Create takes the net id from the ISpawnable, only
 * that packed id is sent, and the client pool's unspawn event is raised on arrival.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Removes the networked object with the given net id from the clients.
    /// </summary>
    public class UnspawnData : BaseData
    {
        public const short MsgType = 2015;

        public uint NetId { get; private set; }

        public static UnspawnData Create(ISpawnable spawnable)
        {
            var data = DataFactory.Create<UnspawnData>();
            // The id is read once at creation; later changes to the spawnable do not reach this
            // message.
            data.NetId = spawnable.GetSpawnNetId();
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
        }

        public override string EventName
        {
            get { return ClientPool.EVENT_UNSPAWN; }
        }
    }
}
