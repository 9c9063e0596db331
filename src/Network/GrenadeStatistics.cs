using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// How one grenade of a player was aimed and how much damage it did, for the fight report.
    /// </summary>
    public class GrenadeStatistics
    {
        public enum AimingType
        {
            tap,
            center_drag,
            side_drag
        }

        public GrenadeStatistics(AimingType aimingType, float aimingDuration)
        {
            Aiming = aimingType;
            AimingDuration = aimingDuration;
        }

        public AimingType Aiming { get; private set; }
        public float AimingDuration { get; private set; }

        /// <summary>
        /// Sum of the damage factors of the targets the grenade hit.
        /// </summary>
        public float TotalDamageFactor { get; set; }

        public object ToJson()
        {
            return new Dictionary<string, object>
            {
                { "aimingType", Aiming.ToString() },
                { "aimingDuration", AimingDuration },
                { "damageFactor", TotalDamageFactor }
            };
        }
    }
}
