/*
 * Tells the receiver which subscene to activate, identified only by its integer index.
 */
using UnityEngine.Networking;

namespace Network
{
    public class ActivateSubscene : BaseData
    {
        public const short MsgType = 1055;

        public override short MessageType { get { return ActivateSubscene.MsgType; } }

        public int SceneIndex { get; private set; }

        public ActivateSubscene() { }

        public static ActivateSubscene Create(int sceneIndex)
        {
            var instance = DataFactory.Create<ActivateSubscene>();
            instance.SceneIndex = sceneIndex;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The index is read as a full four-byte int, matching the unpacked int write in
            // Serialize rather than the packed form other messages use.
            SceneIndex = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(SceneIndex);
        }

        public override string EventName
        {
            get
            {
                return "Connector.activateSubscene";
            }
        }
    }
}
