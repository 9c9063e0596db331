/// <summary>
/// Kind of fight. None (-1) is a fight whose kind is not known.
/// </summary>
public enum GameMode
{
    None = -1,
    PVE,
    PVP,
    COOP,
    Single,
    Normal,
    Training,
    Pvp,
    Playing
}
