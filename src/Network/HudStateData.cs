/*
 * Tells the receiver which HUD mode is active, whether it accepts interaction, and a camera point
 * id. The mode is sent as an int32 after a bool, and the camera id follows.
 */
using UnityEngine.Networking;

namespace Network
{
    public class HudStateData
        : BaseData
    {
        public new const short MsgType = 1058;

        public bool Interactable { get; private set; }
        public HudState State { get; private set; }
        public int CamPointId { get; private set; }

        /// <summary>
        /// camPointId defaults to -1 when the caller does not pass one.
        /// </summary>
        public static HudStateData Create(bool interactable, HudState hudState, int camPointId = -1)
        {
            var packetData = DataFactory.Create<HudStateData>();
            packetData.Interactable = interactable;
            packetData.State = hudState;
            packetData.CamPointId = camPointId;

            return packetData;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            Interactable = reader.ReadBoolean();
            // The int is cast without a range check, so a value outside 0–2 yields an enum value
            // with no name.
            State = (HudState) reader.ReadInt32();
            CamPointId = reader.ReadInt32();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Interactable);
            writer.Write((int) State);
            writer.Write(CamPointId);
        }

        public override string EventName
        {
            get { return "Connector.hudStateChanged"; }
        }

        /// <summary>
        /// The implicit values are Game 0, Intro 1 and CutScene 2. Reordering or inserting members
        /// changes the numbers on the wire.
        /// </summary>
        public enum HudState
        {
            Game = 0,
            Intro,
            CutScene
        }
    }
}
