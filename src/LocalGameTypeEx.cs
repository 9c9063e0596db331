/// <summary>
/// Maps each LocalGameType value to a short lowercase string identifier through a switch. Any value
/// without its own case, including values cast from unlisted integers, falls through to "unknown".
/// </summary>
public static class LocalGameTypeEx
{
    public static string GetIdentifier(this LocalGameType type)
    {
        switch (type)
        {
            case LocalGameType.Mission:
                return "mission";
            case LocalGameType.Mine:
                return "mine";
            case LocalGameType.BaseDefence:
                return "base";
            case LocalGameType.CitadelAttack:
                return "citadel";
            case LocalGameType.Terror:
                return "terror";
            case LocalGameType.PvpFight:
                return "pvp";
            case LocalGameType.OfferFight:
                return "offer";
            default:
                return "unknown";
        }
    }
}
