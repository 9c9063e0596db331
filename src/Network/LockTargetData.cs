using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// A payload-free packet; the message type alone is the signal.
    /// </summary>
    public class LockTargetData
        : BaseData
    {
        public new const short MsgType = 1098;

        public LockTargetData() { }

        public static LockTargetData Create()
        {
            return DataFactory.Create<LockTargetData>();
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
           
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
           
        }
    }
}
