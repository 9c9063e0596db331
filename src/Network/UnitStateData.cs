namespace Network
{
    /// <summary>
    /// State of a unit, written by its UnitState. Only the fields in the flag mask are in it.
    /// </summary>
    public class UnitStateData : SyncStateData
    {
        public new const short MsgType = 2002;

        public static UnitStateData Create(uint netId, UnitState state, uint flag)
        {
            var data = DataFactory.Create<UnitStateData>();
            data.SetState(netId, writer => state.Serialize(writer, flag));
            return data;
        }

        public override string EventName
        {
            get { return "UnitStateData.unitState"; }
        }
    }
}
