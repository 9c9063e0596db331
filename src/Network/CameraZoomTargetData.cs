/*
 * Names the unit the camera should zoom to, together with the game mode.
 */
using UnityEngine.Networking;

namespace Network
{
    public class CameraZoomTargetData : BaseData
    {
        public const string EVENT_CAMERA_ZOOM_TARGET = "lastBotData.lastBot";

        public const short MsgType = 1079;

        public CameraZoomTargetData() { }

        public override short MessageType { get { return CameraZoomTargetData.MsgType; } }

        public string Id { get; private set; }

        public GameMode GameMode { get; private set; }

        public static CameraZoomTargetData Create(string id, GameMode gameMode)
        {
            var instance = DataFactory.Create<CameraZoomTargetData>();
            instance.Id = id;
            instance.GameMode = gameMode;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Id = reader.ReadString();
            // Game mode is a 16-bit integer here, while AcceptData sends it as one signed byte.
            // Each message must read it the way it was written.
            GameMode = (GameMode)reader.ReadInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Id);
            writer.Write((short)GameMode);
        }

        public override string EventName
        {
            get { return EVENT_CAMERA_ZOOM_TARGET; }
        }
    }
}
