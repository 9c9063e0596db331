namespace Network.AI
{
    /// <summary>
    /// Message ids the AI sends to the clients.
    /// </summary>
    public static class CommandId
    {
        public const short ServerBotSpawn = BotSpawnData.MsgType;
    }
}
