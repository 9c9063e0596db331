/*
 * Carries extra details of a starting wave: its WaveTypes kind and its timeout as a float. Create
 * sets both, and the serialization methods write them as an Int32 and then a Single.
 */
using ServerData;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Kind of the wave that starts and the time it lasts.
    /// </summary>
    public class SpawnNextWaveAdditionalData : BaseData
    {
        public WaveTypes WaveType { get; private set; }
        public float WaveTimeout { get; private set; }

        public static SpawnNextWaveAdditionalData Create(WaveTypes waveType, float waveTimeout)
        {
            var data = DataFactory.Create<SpawnNextWaveAdditionalData>();
            data.WaveType = waveType;
            data.WaveTimeout = waveTimeout;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The wave type travels as an Int32 and is cast back, mirroring Serialize. Reading the
            // float first would misplace both values.
            WaveType = (WaveTypes)reader.ReadInt32();
            WaveTimeout = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((int)WaveType);
            writer.Write(WaveTimeout);
        }

        public override string EventName
        {
            get { return "Connector.spawnNextWaveAdditional"; }
        }
    }
}
