/*
 * Gives aim-magnet sensitivity as a function of distance, from a list of distance bands that each
 * carry their own sensitivity range.
 */
using System.Collections.Generic;
using Tools;
using UnityEngine;

namespace GamePlay
{
    [CreateAssetMenu(menuName = "ScriptableObject/SniperAimMagnetSettings")]
    public class SniperAimMagnetSettings : ScriptableObject
    {
        [System.Serializable]
        public class Setting
        {
            public float DistanseMin;
            public float DistanseMax;
            [Range(0f, 1f)]
            public float SensitivityMin;
            [Range(0f, 1f)]
            public float SensitivityMax;
        }

        public List<Setting> Settings;

        public float TargetChangeTime;

        [ReadOnly]
        public float CurrentSensitivity;
        [ReadOnly]
        public float CurrentDistance;

        public float GetSensitivity(float distance, float scale = 1f)
        {
            // The first band whose range, multiplied by scale, contains distance wins; with no
            // match the result is 0 and the Current fields keep their old values.
            var setting = Settings.Find(info => distance >= info.DistanseMin * scale && distance <= info.DistanseMax * scale);
            if (setting == null)
            {
                return 0f;
            }

            CurrentDistance = distance;

            distance = distance - setting.DistanseMin * scale;
            // Example: band 10 to 30 with sensitivity 0.2 to 0.6 and distance 20 gives t 0.5 and
            // 0.4; the Max below keeps the result no lower than SensitivityMin.
            var sensitivity = Mathf.Lerp(setting.SensitivityMin, setting.SensitivityMax, distance / (setting.DistanseMax * scale - setting.DistanseMin * scale));
            CurrentSensitivity = Mathf.Max(setting.SensitivityMin, sensitivity);
            return CurrentSensitivity;
        }
    }
}
