namespace Network.Client.PsiPower
{
    /// <summary>
    /// Events of the explosions psi powers cause; they reach the game and its players as grenade
    /// hits.
    /// </summary>
    public static class GrenadeController
    {
        public const string EVENT_EXPLOSION = "Grenade.Explosion";
    }
}
