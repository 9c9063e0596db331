/*
 * Reports that one unit has started or stopped aiming at another, carrying both unit ids and an
 * on/off flag.
 */
using UnityEngine.Networking;

namespace Network
{
    public class AimingNotificationData : BaseData
    {
        public const short MsgType = 1097;

        public AimingNotificationData()
        {
        }

        public string AimingUnitId { get; private set; }
        public string TargetUnitId { get; private set; }
        public bool IsActive { get; private set; }

        public override string EventName
        {
            get
            {
                return "Connector.aimingNotification";
            }
        }

        public static AimingNotificationData Create(string aimingUnitId, string targetUnitId, bool isActive)
        {
            var result = DataFactory.Create<AimingNotificationData>();
            result.AimingUnitId = aimingUnitId;
            result.TargetUnitId = targetUnitId;
            result.IsActive = isActive;

            return result;
        }

        /// <summary>
        /// The order is aiming unit, target unit, then flag. Deserialize reads in the same order,
        /// and the flag is a single boolean.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(AimingUnitId);
            writer.Write(TargetUnitId);
            writer.Write(IsActive);
        }

        public override void Deserialize(NetworkReader reader)
        {
            AimingUnitId = reader.ReadString();
            TargetUnitId = reader.ReadString();
            IsActive = reader.ReadBoolean();
        }
    }
}
