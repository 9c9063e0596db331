/*
 * Byte-sized AI danger zone kinds covering grenade, ray and detonation phases.
 */
namespace Network.AI
{
    public enum DangerZoneType :byte
    {
        PreparingToThrowGrenade,
        FlyingGrenade,
        LongGrenade,
        PreparingToThrowRay,
        RayAttack,
        PreparingToDetonate,
    }
}
