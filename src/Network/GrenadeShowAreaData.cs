using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    ///     Отправляется когда гранаты должны начать засвечивать область где взорвется бомба.
    /// </summary>
    public class GrenadeShowAreaData : BaseData
    {
        #region Constants

        public new const short MsgType = 2011;

        #endregion

        #region Values

        /// <summary>
        /// Time is stored in 1/500 s steps: 3 s is stored as 1500, and the longest time that fits
        /// is about 131 s.
        /// </summary>
        private ushort _timeToExplosion; //< Время до взрыва (в секундах).

        #endregion

        #region Properties

        /// <summary>
        ///     Время до взрыва (в секундах).
        /// </summary>
        public float TimeToExplosion
        {
            get { return _timeToExplosion / 500F; }
            set { _timeToExplosion = (ushort) (value * 500); }
        }

        /// <summary>
        ///     Id сетевого объекта который взорвется.
        /// </summary>
        public uint NetId { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        ///     Создаёт пакет данных со значениями как переданных аргументах.
        /// </summary>
        /// <param name="netId">Id сетевого объекта.</param>
        /// <param name="timeToExplosion">Время до взрыва (в секундах).</param>
        /// <returns>Новый пакет данных.</returns>
        public static GrenadeShowAreaData Create(uint netId, float timeToExplosion)
        {
            var packet = DataFactory.Create<GrenadeShowAreaData>();
            packet.TimeToExplosion = timeToExplosion;
            packet.NetId = netId;
            return packet;
        }

        /// <summary>
        ///     Читает переданный поток байт как пакет данных описанный в данном классе.
        /// </summary>
        /// <param name="reader">Поток переданных байт.</param>
        public override void Deserialize(NetworkReader reader)
        {
            // The packed encoding keeps small NetIds down to one or a few bytes.
            NetId = reader.ReadPackedUInt32();
            _timeToExplosion = reader.ReadUInt16();
        }

        /// <summary>
        ///     Пишет в переданный поток байт данные из пакета.
        /// </summary>
        /// <param name="writer">Поток байт куда писать.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.Write(_timeToExplosion);
        }

        #endregion

        public override string EventName
        {
            get
            {
                return "Grenade.ShowArea";
            }
        }
    }
}
