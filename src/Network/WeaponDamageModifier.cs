/*
 * Provides a damage modifier, built through Create, whose GetDamage returns the base damage
 * unchanged whatever the distance; subclasses may override it.
 */
using UnityEngine;

namespace Network
{
    public class WeaponDamageModifier
    {
        protected WeaponDamageModifier()
        {
        }

        public static WeaponDamageModifier Create()
        {
            WeaponDamageModifier result = new WeaponDamageModifier();
            return result;
        }

        public virtual float GetDamage(float baseDamage, float distance)
        {
            return baseDamage;
        }
    }
}
