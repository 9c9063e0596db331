/*
 * Lists four weapon sound cues, covering reload start and stop and firing.
 */
namespace GamePlay.Audio
{
    public enum WeaponSounds
    {
        ReloadStart,
        ReloadStop,
        Shoot,
        ShootEnd
    }
}
