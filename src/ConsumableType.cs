/// <summary>
/// Kinds of consumable, with None for no consumable.
/// </summary>
public enum ConsumableType
{
    None,
    Grenade,
    Launcher,
    PsiPower,
    FirstAidKit,
    Stasis,
    Knife
}
