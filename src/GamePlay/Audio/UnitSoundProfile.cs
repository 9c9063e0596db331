/*
 * Asset holding the clips a unit plays for each event, with random picks for deaths and bullet
 * hits and an editor check that keeps the bullet-hit timeout range ordered.
 */
namespace GamePlay.Audio
{
    using System.Collections.Generic;

    using UnityEngine;

    using Assets.Scripts.Common;

    [CreateAssetMenu]
    public class UnitSoundProfile : ScriptableObject
    {
        public AudioClip UsingMedkit;

        public AudioClip PickupItem;

        public AudioClip Selfkill;

        public AudioClip ThrowGrenade;

        public AudioClip ThrowMissile;

        public AudioClip WeaponChange;

        public AudioClip Headshot;

        public AudioClip RunningLoop;

        

        public List<AudioClip> Footsteps;

        public List<AudioClip> Deaths;
        private int _deathLastIndex;

        public List<AudioClip> BulletHits;

        public float MinBulletHitTimeout;
        public float MaxBulletHitTimeout;

        public AudioClip GetRandomDeathClip()
        {
            if (Deaths.Count == 0)
            {
                return null;
            }

            if (Deaths.Count == 1)
            {
                return Deaths[0];
            }

            // The int upper bound of Range is exclusive, so this picks 0..Count-2, and a pick
            // equal to the last index moves up one, so a death clip never repeats twice in a row:
            // with Count 3 and last index 1, 0 stays and 1 becomes 2.
            var result = Random.Range(0, Deaths.Count - 1);
            if (result == _deathLastIndex)
            {
                result++;
            }

            _deathLastIndex = result;
            return Deaths[result];
        }

        public AudioClip GetRandomBulletHitClip()
        {
            return BulletHits.Count > 0 ? BulletHits.GetRandom() : null;
        }

        private void OnValidate()
        {
            MinBulletHitTimeout = Mathf.Max(0, MinBulletHitTimeout);
            MaxBulletHitTimeout = Mathf.Max(MinBulletHitTimeout, MaxBulletHitTimeout);
        }
    }
}
