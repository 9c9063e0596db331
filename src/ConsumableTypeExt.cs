/*
 * Extension methods that classify a ConsumableType: which inventory slot it takes, whether it is
 * thrown, and whether it needs aiming.
 */
using UI.Screens.PlayerProfile;

public static class ConsumableTypeExt
{
    public static ConsumableSlot GetSlot(this ConsumableType type)
    {
        switch (type)
        {
            case ConsumableType.Grenade:
                return ConsumableSlot.Grenades;
            case ConsumableType.FirstAidKit:
                return ConsumableSlot.FirstAidKits;
            // Launcher and Stasis share one slot. Every other type without a case, such as
            // PsiPower or Knife, falls through to Unknown.
            case ConsumableType.Launcher:
            case ConsumableType.Stasis:
                return ConsumableSlot.LauncherOrStasis;
            default:
                return ConsumableSlot.Unknown;
        }
    }

    public static bool IsThrowable(this ConsumableType type)
    {
        return type == ConsumableType.Grenade;
    }

    public static bool HasAiming(this ConsumableType type)
    {
        // PsiPower aims but is not throwable, so ConsumeClient puts no grenade in the hand for it.
        return type == ConsumableType.Grenade || type == ConsumableType.PsiPower;
    }
}
