using GamePlay.Sync;
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    ///     Передает события о взрыве гранаты.
    /// </summary>
    public class GrenadeShowExplosionData : BaseData
    {
        #region Constants

        public new const short MsgType = 2012;

        #endregion

        #region Values

        /// <summary>
        /// Duration is stored in 1/500 s steps, the same scaling as the other grenade packets; 0.5
        /// s is stored as 250.
        /// </summary>
        private ushort _duration; //< Длительность работы бомбы(эффектов) (в секундах).
        public string EffectPath; //< Путь к эффекту взрыва
        #endregion

        #region Properties

        /// <summary>
        ///     Длительность работы бомбы(эффектов) (в секундах).
        /// </summary>
        public float Duration
        {
            get { return _duration / 500F; }
            set { _duration = (ushort) (value * 500); }
        }

        /// <summary>
        ///     Id сетевого объекта который взорвался.
        /// </summary>
        public uint NetId { get; set; }

        public Vector3 Position { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        ///     Создаёт пакет данных со значениями как переданных аргументах.
        /// </summary>
        /// <param name="netId">Id сетевого объекта.</param>
        /// <param name="position">Где взорвалась бомба.</param>
        /// <param name="effectPath">Эффект взрыва</param>
        /// <param name="duration">Длительность работы эффектов.</param>
        /// <returns>Новый пакет данных.</returns>
        public static GrenadeShowExplosionData Create(uint netId, Vector3 position, string effectPath, float duration)
        {
            var packet = DataFactory.Create<GrenadeShowExplosionData>();
            packet.Duration = duration;
            packet.Position = position;
            packet.EffectPath = effectPath;
            packet.NetId = netId;
            return packet;
        }

        /// <summary>
        ///     Читает переданный поток байт как пакет данных описанный в данном классе.
        /// </summary>
        /// <param name="reader">Поток переданных байт.</param>
        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
            var position = Vector3.zero;
            CompressedVector.Deserialize(reader, ref position);
            Position = position;
            _duration = reader.ReadUInt16();
            EffectPath = reader.ReadString();
        }

        /// <summary>
        ///     Пишет в переданный поток байт данные из пакета.
        /// </summary>
        /// <param name="writer">Поток байт куда писать.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            new CompressedVector(Position).Serialize(writer);
            writer.Write(_duration);
            // EffectPath is written as a string with a length prefix, so the receiver gets the
            // same effect path text.
            writer.Write(EffectPath);
        }

        #endregion

        public override string EventName
        {
            get
            {
                return "Grenade.ShowExplosion";
            }
        }
    }
}
