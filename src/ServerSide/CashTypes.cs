namespace ServerSide
{
    /// <summary>
    /// The premium cash the player pays with; code is its money code.
    /// </summary>
    public static class CashTypes
    {
        public const int code = (int) AdminInfo.MoneyCodes.MoneyCodeGem;
    }
}
