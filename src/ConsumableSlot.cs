/// <summary>
/// Slots a consumable can sit in; launchers and stasis share one slot.
/// </summary>
public enum ConsumableSlot
{
    Grenades,
    FirstAidKits,
    LauncherOrStasis,
    Unknown
}
