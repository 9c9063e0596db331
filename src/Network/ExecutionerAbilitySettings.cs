using UnityEngine;

namespace Network
{
    /// <summary>
    /// Settings of the executioner ability on a unit: the lightning that strikes the enemies near
    /// it every Period seconds, and the armor effects shown while it is on.
    /// </summary>
    public class ExecutionerAbilitySettings : MonoBehaviour
    {
        /// <summary>
        /// Set from the player's skill when the ability is created.
        /// </summary>
        [HideInInspector]
        public int Damage;

        public float Period = 1f;
        public float Radius = 5f;
        public ParticleSystem[] ArmorEffects = new ParticleSystem[0];
    }
}
