namespace ServerData
{
    /// <summary>
    /// Money codes of the server's currencies.
    /// </summary>
    public enum ServerMoneyType
    {
        Gems = 2
    }
}
