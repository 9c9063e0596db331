namespace GamePlay.BattleHUD
{
    /// <summary>
    /// Animations of a HUD button, played by their name as animator triggers.
    /// </summary>
    public enum ButtonPlay
    {
        Default,
        Hide,
        Dead,
        CooldownEnd
    }
}
