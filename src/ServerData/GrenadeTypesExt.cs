using Network;

namespace ServerData
{
    public static class GrenadeTypesExt
    {
        /// <summary>
        /// The damage a grenade of this type deals; None, like a plain shrapnel grenade, is
        /// explosive.
        /// </summary>
        public static DamageTypeCode AsDamageTypeCode(this GrenadeTypes type)
        {
            switch (type)
            {
                case GrenadeTypes.acid: return DamageTypeCode.Acid;
                case GrenadeTypes.incendiary: return DamageTypeCode.Fire;
                case GrenadeTypes.psi: return DamageTypeCode.PsiPower;
                case GrenadeTypes.energy: return DamageTypeCode.Energy;
                default: return DamageTypeCode.Explosive;
            }
        }
    }
}
