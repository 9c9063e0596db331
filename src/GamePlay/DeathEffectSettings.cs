/*
 * Groups the death settings: the effect prefab asset, the default target materials and the
 * material overrides for each damage type. Both arrays start empty.
 */
using System;

namespace GamePlay
{
    [Serializable]
    public class DeathEffectSettings
    {
        public DeathEffectsSettings DeathEffects;
        public TargetMaterialsSettings[] DefaultDeath = new TargetMaterialsSettings[0];
        public DamageTypeDeathMaterials[] DamageTypeDeath = new DamageTypeDeathMaterials[0];
    }
}
