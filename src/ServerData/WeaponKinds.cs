 
/*
 * Weapon kinds with codes 1 to 5; None is 0 and the default.
 */
namespace ServerData
{
    public enum WeaponKinds
    {
        None,
        submachine_gun = 1,
        shot_gun = 2,
        machine_gun = 3,
        sniper_rifle = 4,
        Grenade = 5,
    }

}//namespace ServerData
