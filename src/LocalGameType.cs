/// <summary>
/// Kinds of local game, with Unknown for a game of no known kind.
/// </summary>
public enum LocalGameType
{
    Unknown,
    Mission,
    Mine,
    BaseDefence,
    CitadelAttack,
    Terror,
    PvpFight,
    OfferFight,
    Tournament,
    Pve,
    Duel
}
