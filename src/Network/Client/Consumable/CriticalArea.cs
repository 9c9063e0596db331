/*
 * Holds the radius and damage multiplier of a consumable's critical zone; Grenade fills these from
 * the item's properties.
 */
using UnityEngine;

namespace Network.Client.Consumable
{
    public class CriticalArea
    {
        public CriticalArea(float criticalRadius, float criticalMultiplier)
        {
            CriticalRadius = criticalRadius;
            CriticalMultiplier = criticalMultiplier;
        }

        public float CriticalRadius { get; private set; }

        public float CriticalMultiplier { get; private set; }
    }
}
