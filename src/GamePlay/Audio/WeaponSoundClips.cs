/*
 * Asset holding one weapon's sound clips and its fire-loop settings, created from the Audio menu.
 */
using UnityEngine;

namespace GamePlay.Audio
{
    [CreateAssetMenu(menuName = "Audio/Weapon Sound Clips")]
    public class WeaponSoundClips : ScriptableObject
    {
        public bool LoopFire;
        public AudioClip[] Fire;
        public AudioClip FireEnd;
        public AudioClip Reload;
        public AudioClip AimIn;
        public float BreakLoopTime = 0.3f;
    }
}
