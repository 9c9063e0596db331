// Stand-in for the engine's internal UnityEngine.Networking.ObjectDestroyMessage (UNet): the destroy or hide of one object on a client.
namespace UnityEngine.Networking
{
    internal class ObjectDestroyMessage : MessageBase
    {
        public NetworkInstanceId netId;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
        }
    }
}
