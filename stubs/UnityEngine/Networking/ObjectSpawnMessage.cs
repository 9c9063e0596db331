// Stand-in for the engine's internal UnityEngine.Networking.ObjectSpawnMessage (UNet): the spawn of one object on a client.
namespace UnityEngine.Networking
{
    internal class ObjectSpawnMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public NetworkHash128 assetId;
        public Vector3 position;
        public byte[] payload;
        public Quaternion rotation;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            assetId = reader.ReadNetworkHash128();
            position = reader.ReadVector3();
            payload = reader.ReadBytesAndSize();
            rotation = reader.ReadQuaternion();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(assetId);
            writer.Write(position);
            writer.WriteBytesFull(payload);
            writer.Write(rotation);
        }
    }
}
