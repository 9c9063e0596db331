using UnityEngine;
using UnityEngine.Networking;
using Network.Client;

namespace Network
{
    /// <summary>
    /// Carries an aiming request for a grenade throw. Unlike the grenade packets above, the target
    /// and time are sent at full float precision.
    /// </summary>
    public class GrenadeTargetData : BaseData
    {
        public new const short MsgType = 1087;
        public Vector3 Target { get; private set; }
        public string UnitId { get; private set; }
        public bool AutoFire { get; private set; }
        public GrenadeStatistics.AimingType AimingType { get; private set; }
        public float AimingDuration { get; private set; }

        /// <summary>
        /// Создает новый пакет с данный, переданными в аргументах.
        /// </summary>
        /// <param name="target">Точка для броска гранаты.</param>
        /// <param name="unitId">Идентификатор юнита, к которому привязки точка для броска.</param>
        /// <param name="autoFire">Происходит ли выстрел по цели автоматически.</param>
        /// <param name="aimingType">Тип сброса гранаты.</param>
        /// <param name="aimingDuration">Время долета в секундах.</param>
        /// <returns>Новый пакет с данный, переданными в аргументах.</returns>
        public static GrenadeTargetData Create(Vector3 target, string unitId, bool autoFire, GrenadeStatistics.AimingType aimingType, float aimingDuration)
        {
            var packet = DataFactory.Create<GrenadeTargetData>();
            packet.Target = target;
            packet.UnitId = unitId;
            packet.AutoFire = autoFire;
            packet.AimingType = aimingType;
            packet.AimingDuration = aimingDuration;
            return packet;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            Target = reader.ReadVector3();
            UnitId = reader.ReadString();
            AutoFire = reader.ReadBoolean();
            AimingType = (GrenadeStatistics.AimingType) reader.ReadByte();
            AimingDuration = reader.ReadSingle();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Target);
            writer.Write(UnitId);
            writer.Write(AutoFire);
            // The cast to byte drops any enum value above 255.
            writer.Write((byte)AimingType);
            writer.Write(AimingDuration);
        }
    }
}
