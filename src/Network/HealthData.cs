/*
 * Reports a player's remaining health both as an absolute count and as a percentage, plus a flag
 * for whether gain or loss effects should play. The fields travel in a fixed order: id string,
 * int32 health, float percent, then bool flag.
 */
using static Network.Client.Player;
using UnityEngine.Networking;

namespace Network
{
    public class HealthData : BaseData
    {
        public new const short MsgType = 1046;

        public string PlayerId { get; private set; }

        /// <summary>
        /// Показывает абсолютное количество осташихся у цели жизней. 
        /// </summary>
        public int Health { get; private set; }

        /// <summary>
        /// Показывает количество остатвшихся жизней в процентах.
        /// </summary>
        public float Percent { get; private set; }

        /// <summary>
        /// Нужно ли показывать анимацию или любые другие эффекты прихбавкения или убавления здоровья.
        /// </summary>
        public bool ShowEffect { get; private set; }

        /// <summary>
        /// showEffect defaults to false. Percent is stored as given and is not derived from health
        /// here, so the caller is responsible for keeping the two consistent.
        /// </summary>
        public static HealthData Create(string playerId, int health, float percent, bool showEffect = false)
        {
            var packetData = DataFactory.Create<HealthData>();
            packetData.PlayerId = playerId;
            packetData.Health = health;
            packetData.Percent = percent;
            packetData.ShowEffect = showEffect;
            return packetData;
        }

        /// <summary>
        /// The read order must match Serialize exactly, since the fields carry no tags.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            Health = reader.ReadInt32();
            Percent = reader.ReadSingle();
            ShowEffect = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.Write(Health);
            writer.Write(Percent);
            writer.Write(ShowEffect);
        }

        public override string EventName
        {
            get
            {
                return "Connector.setHealth";
            }
        }
    }
}
