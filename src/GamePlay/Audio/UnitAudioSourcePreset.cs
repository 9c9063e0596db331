/*
 * Holds one Inspector-assigned AudioSource per unit event, such as medkit use, death, footsteps
 * and the running loop, with no behaviour of its own.
 */
namespace GamePlay.Audio
{
    using UnityEngine;

    public class UnitAudioSourcePreset : MonoBehaviour
    {
        public AudioSource UsedMedKit;

        public AudioSource PickupItem;

        public AudioSource Selfkill;

        public AudioSource Death;

        public AudioSource Headshot;

        public AudioSource BulletHit;

        public AudioSource ThrowGrenade;

        public AudioSource ThrowMissile;

        public AudioSource WeaponChange;

        public AudioSource Footstep;

        public AudioSource RunningLoop;
    }
}
