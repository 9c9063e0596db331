/*
 * Holds an ambience source and a set of music tracks, and hands out the ambience together with one
 * randomly chosen track per fight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Audio
{
    public class FightMusic : MonoBehaviour
    {
        [SerializeField] AudioSource[] _music;
        [SerializeField] AudioSource _ambience;

        public AudioSource Ambience
        {
            get
            {
                return _ambience;
            }
        }

        public List<AudioSource> GetRandomMusicForFight()
        {
            var sounds = new List<AudioSource>();
            sounds.Add(_ambience);
            // The integer Random.Range excludes its maximum, so a three-track array yields 0, 1 or
            // 2.
            int soundId = Random.Range(0, _music.Length);
            sounds.Add(_music[soundId]);

            return sounds;
        }
    }
}
