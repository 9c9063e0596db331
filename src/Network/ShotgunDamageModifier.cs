/*
 * Scales shotgun damage by distance. Inside the near distance the near modifier applies, beyond
 * the far distance the far modifier applies, and in between the modifier is interpolated linearly.
 * Create reads both ranges from the storage weapon settings.
 */
using GamePlay;
using UnityEngine.Assertions;

namespace Network
{
    using UnityEngine;

    public class ShotgunDamageModifier : WeaponDamageModifier
    {
        private Vector2 _distanceRange;
        private Vector2 _modifierRange;

        protected ShotgunDamageModifier()
        {
        }

        public static WeaponDamageModifier Create(ServerData.Storage storage)
        {
            ShotgunDamageModifier modifier = new ShotgunDamageModifier();

            var settings = storage.WeaponSettings;
            modifier._distanceRange = new Vector2(settings.ShotgunNearDistance, settings.ShotgunFarDistance);
            modifier._modifierRange =
                new Vector2(settings.ShotgunNearDamageModifier, settings.ShotgunFarDamageModifier);

            return modifier;
        }

        public override float GetDamage(float baseDamage, float distance)
        {
            float xRange = Mathf.Max(0, _distanceRange.y - _distanceRange.x); // distance between two points
            float xValue = Mathf.Max(0, distance - _distanceRange.x); // value clamped to the range

            // If the far distance is not greater than the near one, damage passes through
            // unchanged.
            if (xRange > 0)
            {
                float scaleModifier = Mathf.Clamp01(xValue / xRange); // normalized 


                // Example: near 5, far 15 and modifiers 1 and 0.5 at distance 10 give a factor of
                // 0.5 and a modifier of 0.75, so 100 damage becomes 75.
                baseDamage *= Mathf.Lerp(_modifierRange.x, _modifierRange.y, scaleModifier);
            }

            return baseDamage;
        }
    }
}
