/*
 * An asset that maps grenade damage types to audio clips; GetSound returns the clip of the first
 * entry whose damage type matches.
 */
using System.Collections.Generic;

using Network;

using UnityEngine;

namespace GamePlay.Audio
{
    [CreateAssetMenu(menuName = "Audio/Grenade Sound Clips")]
    public class GrenadeSoundClips : ScriptableObject
    {
        [SerializeField]
        private List<GrenadeSound> _grenadeSounds;

        public AudioClip GetSound(DamageTypeCode damageType)
        {
            // Find returns a default struct when nothing matches, so an unlisted type yields a
            // null clip.
            return _grenadeSounds.Find(sound => sound.DamageType == damageType).Clip;
        }

        [System.Serializable]
        public struct GrenadeSound
        {
            public DamageTypeCode DamageType;
            public AudioClip Clip;
        }
    }
}
