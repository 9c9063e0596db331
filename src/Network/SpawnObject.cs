namespace Network
{
    /// <summary>
    /// Marks the root of a fight's logic or static level part, so the game can spawn it on the
    /// players' clients like any other networked object. It carries no data of its own.
    /// </summary>
    public class SpawnObject : AbstractSpawnable<BaseData>
    {
        public override BaseData GetCustomData()
        {
            return null;
        }
    }
}
