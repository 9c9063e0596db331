// Stand-in for the engine's UnityEngine.Networking.MessageBase (UNet): a message that writes and reads itself.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }
}
