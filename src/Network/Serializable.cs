/*
 * Declares a Serialize and Deserialize pair over a Unity NetworkWriter and NetworkReader.
 */
using UnityEngine.Networking;

namespace Network
{
    public interface Serializable
    {
        void Deserialize(NetworkReader reader);

        void Serialize(NetworkWriter writer);
    }
}
