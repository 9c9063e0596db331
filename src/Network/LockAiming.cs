/*
 * A one-field message whose whole payload is the ShouldLock bool. Create builds the instance
 * through DataFactory, and Serialize and Deserialize each handle just that one value.
 */
using UnityEngine.Networking;

namespace Network
{
    public class LockAiming : BaseData
    {
        public new const short MsgType = 1092;

        public LockAiming() { }

        public bool ShouldLock { get; private set; }

        /// <summary>
        /// The instance comes from DataFactory, and only ShouldLock is set.
        /// </summary>
        public static LockAiming Create(bool shouldLock)
        {
            var packetData = DataFactory.Create<LockAiming>();
            packetData.ShouldLock = shouldLock;
            return packetData;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            ShouldLock = reader.ReadBoolean();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ShouldLock);
        }

        public override string EventName
        {
            get { return "Connector.lockAiming"; }
        }
    }
}
