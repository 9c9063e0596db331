/*
 * Carries a lock flag and two dependent options, sent as three bools in a fixed order. Create ties
 * both options to the lock flag.
 */
using UnityEngine.Networking;

namespace Network
{
    public class LockConsumablesData : BaseData
    {
        public new const short MsgType = 1085;

        public LockConsumablesData() { }

        public bool ShouldLock { get; private set; }

        public bool ShouldHideInterface { get; private set; }

        public bool CancelConsumables { get; private set; }

        /// <summary>
        /// Both options can be true only when shouldLock is true. Create(false, true, true) gives
        /// three false values, and Create(true) gives hide false and cancel true.
        /// </summary>
        public static LockConsumablesData Create(bool shouldLock, bool hideInterface = false, bool cancelConsumables = true)
        {
            var packetData = DataFactory.Create<LockConsumablesData>();
            packetData.ShouldLock = shouldLock;
            packetData.ShouldHideInterface = shouldLock && hideInterface;
            packetData.CancelConsumables = shouldLock && cancelConsumables;
            return packetData;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            // The received values are taken as sent. The dependency enforced in Create is not
            // checked again here.
            ShouldLock = reader.ReadBoolean();
            ShouldHideInterface = reader.ReadBoolean();
            CancelConsumables = reader.ReadBoolean();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ShouldLock);
            writer.Write(ShouldHideInterface);
            writer.Write(CancelConsumables);
        }

        public override string EventName
        {
            get { return "Connector.lockConsumable"; }
        }
    }
}
