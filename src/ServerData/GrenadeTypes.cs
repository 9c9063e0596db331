 
/*
 * Grenade kinds with codes 1 to 5; None is 0 and the default.
 */
namespace ServerData
{
public enum GrenadeTypes
{
None,
shrapnel = 1,
incendiary = 2,
acid = 3,
psi = 4,
energy = 5
}

}//namespace ServerData
