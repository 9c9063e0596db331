namespace UI
{
    /// <summary>
    /// Money codes by name, for UserInfo.GetMoney.
    /// </summary>
    public static class CurrencyType
    {
        public const int Energy = (int) ServerData.MoneyType.Const.RespawnEnergy;
    }
}
