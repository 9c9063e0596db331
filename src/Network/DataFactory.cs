namespace Network
{
    /// <summary>
    /// Builds message payloads; every *Data.Create goes through here.
    /// </summary>
    public static class DataFactory
    {
        public static T Create<T>() where T : BaseData, new()
        {
            return new T();
        }
    }
}
