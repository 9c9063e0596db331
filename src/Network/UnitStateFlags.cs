using System;

namespace Network
{
    /// <summary>
    /// One bit per member, combined in a uint mask, for example Zoomed | Afk = 64 + 131072 =
    /// 131136; bits 24 to 31 are unused.
    /// </summary>
    [Flags]
    public enum UnitStateFlags : uint
    {
        AimingAimingRotation = 1,
        AimingChestRotation = 2,
        Point = 4,
        AimingTarget = 8,
        Static = 16,
        AimingUpdateChest = 32,
        Zoomed = 64,
        DetonateOrMelee = 128,
        Consumable = 256,
        WeaponIndex = 512,
        Immortal = 1024,
        DetonateAiming = 2048,
        PsiPotential = 4096,
        Weapons = 8192,
        DesctuctibleId = 16384,
        PositionAndRotation = 32768,
        Pose = 65536,
        Afk = 131072,
        LaserActive = 262144,
        Freezed = 524288,
        MeleeAiming = 1048576,
        ThrowableGrenadeInHand = 2097152,
        PsiRayPosition = 4194304,
        DisableAutoAimWithImmortal = 8388608
    }
}
