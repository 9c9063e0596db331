/*
 * Sends one movement value by index. A float in the -1 to 1 range is packed into an integer from 0
 * to 1000, so the receiver sees steps of 0.002.
 */
using GamePlay.Sync;
using System;
using UnityEngine.Networking;

namespace Network
{
    public class AcceptMoveData : BaseData
    {
        public const short MsgType = 1105;

        private const float PRECITION = 1000f;

        public AcceptMoveData() { }

        public int Index { get; private set; }
        public float Value { get; private set; }

        public static AcceptMoveData Create(int index, float value)
        {
            var result = DataFactory.Create<AcceptMoveData>();
            result.Index = index;
            result.Value = value;

            return result;
        }

        /// <summary>
        /// Returns the value exactly as the receiver will decode it, so the sender can apply the
        /// same rounded value locally.
        /// </summary>
        public static float Align(float value)
        {
            return Dequantization(Quantization(value));
        }

        public override void Deserialize(NetworkReader reader)
        {
            Index = (int)reader.ReadPackedUInt32();
            Value = Dequantization(reader.ReadPackedUInt32());
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)Index);
            writer.WritePackedUInt32(Quantization(Value));
        }

        /// <summary>
        /// Maps -1..1 onto 0..1000 and truncates. For example, 0.25 becomes 1.25 × 0.5 × 1000 = 625
        /// and decodes back to 0.25, while 0.3337 becomes 666 and decodes to 0.332.
        /// </summary>
        private static uint Quantization(float value)
        {
            return (uint)((value + 1f) * 0.5f * PRECITION);
        }

        private static float Dequantization(uint value)
        {
            return (value / PRECITION) * 2f - 1f;
        }

        public override string EventName
        {
            get
            {
                return "PlayerMovementController.AcceptMove";
            }
        }
    }
}
