/*
 * Network message carrying the local unit's movement state and a float amount, sent under id 1063
 * and raised as the "Connector.moveState" event.
 */
using Network.Client.Movement;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Movement state of the local unit and its progress along the current spline.
    /// </summary>
    public class MovementStateData : BaseData
    {
        public const short MsgType = 1063;

        public MovementStates State { get; private set; }
        public float Amount { get; private set; }

        public static MovementStateData Create(MovementStates state, float amount)
        {
            // Instances come from DataFactory and are filled here, because the setters are
            // private.
            var data = DataFactory.Create<MovementStateData>();
            data.State = state;
            data.Amount = amount;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Reads in the order Serialize writes: one byte of state, then a four-byte float.
            // Changing one side alone breaks the other.
            State = (MovementStates)reader.ReadByte();
            Amount = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            // The state is sent as a byte, so MovementStates values must stay within 0 to 255.
            writer.Write((byte)State);
            writer.Write(Amount);
        }

        public override string EventName
        {
            get { return "Connector.moveState"; }
        }
    }
}
