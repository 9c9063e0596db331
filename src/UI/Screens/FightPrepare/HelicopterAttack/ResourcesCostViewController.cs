namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public static class ResourcesCostViewController
    {
        /// <summary>
        /// Values of the CostState animator int of a price view.
        /// </summary>
        public enum CostState
        {
            Regular,
            RegularInsufficient,
            Premium
        }
    }
}
