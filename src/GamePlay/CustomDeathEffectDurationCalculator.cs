/*
 * Finds how long a death material effect runs: the longest curve among all properties set to
 * Animate, across every material of every target. GetMax reduces one level of nesting through a
 * selector, so the three private methods nest it target → material → property. Because every level
 * starts from 0, empty arrays and non-animated properties add 0, and negative durations never win.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace GamePlay
{
    public class CustomDeathEffectDurationCalculator
    {
        public float GetDuration(TargetMaterialsSettings[] targetMaterialSettings)
        {
            return GetMax(targetMaterialSettings, GetMaxMaterialDuration);
        }

        private float GetMax<TElement>(IEnumerable<TElement> list, System.Func<TElement, float> selectValue)
        {
            var maxDuration = 0F;

            foreach (var item in list)
            {
                var duration = selectValue(item);
                if (maxDuration < duration)
                {
                    maxDuration = duration;
                }
            }

            return maxDuration;
        }

        private float GetMaxMaterialDuration(TargetMaterialsSettings target)
        {
            return GetMax(target.Materials, GetMaxCurveDuration);
        }

        private float GetMaxCurveDuration(MaterialSettings material)
        {
            // The method group binds to the static GetDuration overload, because Properties holds
            // MaterialPropertySettings rather than TargetMaterialsSettings.
            return GetMax(material.Properties, GetDuration);
        }

        private static float GetDuration(MaterialSettings.MaterialPropertySettings settings)
        {
            if (settings.Action == MaterialSettings.MaterialPropertySettings.ActionType.Animate)
            {
                return Utils.GetDuration(settings.AnimationCurve);
            }

            return 0F;
        }
    }
}
