/*
 * Carries a movement delta, a sequence index and a network timestamp as three packed uint32
 * values. Delta is quantized: it is mapped from [-5, 5] onto [0, 1], clamped, multiplied by 1000
 * and truncated, then mapped back on receipt. CurrentValue is set by Create but never written, so
 * a received instance always has its default.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class MoveData
        : BaseData
    {
        #region Nested

        public enum Direction
        {
            None = 0,
            Right = 1,
            Left = 2
        }

        /// <summary>
        /// Whether a move button went down or up.
        /// </summary>
        public enum StateE
        {
            Down,
            Up
        }

        #endregion

        public new const short MsgType = 1041;
        /// <summary>
        /// Gives 1000 steps across the 10-unit range, a resolution of 0.01 in Delta.
        /// </summary>
        private const float PRECISION = 1000F;

        public MoveData()
        {
        }

        public float CurrentValue { get; private set; }
        public float Delta { get; private set; }
        public int Index { get; private set; }
        public int Timestamp { get; private set; }

        public static MoveData Create(float currentValue, float delta, int index)
        {
            var packetData = DataFactory.Create<MoveData>();
            packetData.CurrentValue = currentValue;
            packetData.Delta = delta;
            packetData.Index = index;
            // The timestamp is filled only while a client is active. Otherwise it is left as
            // DataFactory returned it.
            if (NetworkClient.active)
                packetData.Timestamp = NetworkTransport.GetNetworkTimestamp();
            return packetData;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            // For example, 600 becomes 0.6, and 0.6 × 10 − 5 = 1.
            var range = 5F;
            var value = reader.ReadPackedUInt32() / PRECISION;
            Delta = value * 2F * range - range;
            Index = (int)reader.ReadPackedUInt32();
            Timestamp = (int)reader.ReadPackedUInt32();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            var range = 5F;
            // For example, Delta 1 gives (1 + 5) / 10 = 0.6, which is sent as 600. Delta 7 clamps
            // to 1 and is sent as 1000, which decodes to 5, so anything beyond ±5 arrives as ±5.
            var value = Mathf.Clamp01((Delta + range) / (range * 2F));
            writer.WritePackedUInt32((uint)(value * PRECISION));
            writer.WritePackedUInt32((uint)Index);
            writer.WritePackedUInt32((uint)Timestamp);
        }

        public override string EventName
        {
            get { return "Connector.move"; }
        }
    }
}
