/*
 * Three citadel difficulty levels, from ordinary through heroic to deadly.
 */
namespace UI.Screens.Citadel
{
    public enum CitadelDifficulty
    {
        Ordinary,
        Heroic,
        Deadly
    }
}
