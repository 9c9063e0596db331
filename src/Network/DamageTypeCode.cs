/*
 * Lists eight damage type codes numbered 0 to 7, starting at Physical.
 */
namespace Network
{
    public enum DamageTypeCode
    {
        Physical,
        Fire,
        Energy,
        Acid,
        Explosive,
        PsiPower,
        Stasis,
        PsiPowerWpn
    }
}
