/*
 * Defines 24 uint flags. Each is a distinct power of two from 1 (2^0) to 8388608 (2^23), so any
 * set of them can be ORed into one mask and tested with AND. For example, AimingRotation | PointId
 * is 1 | 4 = 5, and 5 & ChestRotation is 0. Bits 2^24 to 2^31 of a uint are unassigned.
 */
namespace Network
{
    public static class UnitStateFlags
    {
        public const uint AimingRotation = 1;
        public const uint ChestRotation = 2;
        public const uint PointId = 4;
        public const uint AimingTarget = 8;
        public const uint Static = 16;
        public const uint UpdateChestState = 32;
        public const uint Zoomed = 64;
        public const uint IsDetonateOrMeleeAim = 128;
        public const uint LastConsumable = 256;
        public const uint WeaponIndex = 512;
        public const uint IsImmortal = 1024;
        public const uint DetonateAiming = 2048;
        public const uint HasPsiPotentialEffect = 4096;
        public const uint Weapons = 8192;
        public const uint DesctuctibleId = 16384;
        public const uint PositionAndRotation = 32768;
        public const uint CurrentPose = 65536;
        public const uint IsAfk = 131072;
        public const uint IsLaserActive = 262144;
        public const uint Freezed = 524288;
        public const uint MeleeAiming = 1048576;
        public const uint ThrowableGrenadeInHand = 2097152;
        public const uint PsiRayPosition = 4194304;
        public const uint DisableImmortalAutoAim = 8388608;
    }
}
