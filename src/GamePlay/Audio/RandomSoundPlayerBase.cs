/*
 * Keeps a small pool of audio sources cloned from a template and plays random clips through them
 * in turn. On Awake, unless a network server is active, it creates _sourceCount instances,
 * detaches them from the hierarchy, points an ObjectFollower on each at this transform and
 * deactivates them. Play then takes the next source, activates it at this object's position and
 * gives it a random clip.
 */
using JetBrains.Annotations;

using Network;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

using Assets.Scripts.Common;

namespace GamePlay.Audio
{
    public class RandomSoundPlayerBase : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("_source")]
        private AudioSource _sourceTemplate;

        [SerializeField]
        private AudioClip[] _audioClips;

        [SerializeField]
        private int _sourceCount = 2;

        private AudioSource[] _sourceInstances;
        private int _currentSoundIndex;

        public virtual bool RequiresManualStart
        {
            get { return true; }
        }

        private void Awake()
        {
            TryInstantiateAudioSources();
        }

        private void Start()
        {
            if (_sourceTemplate.gameObject == gameObject)
            {
                Debug.LogError("ERROR:RandomSoundPlayer, AudioSource must be not on the same object!!!", gameObject);
            }
        }

        public void Play(bool enableFollower = true)
        {
            if (NetworkServer.active)
            {
                return;
            }

            var source = _sourceInstances[_currentSoundIndex];

            var follower = source.gameObject.GetComponentAlways<ObjectFollower>();
            follower.enabled = enableFollower;

            source.gameObject.SetActive(true);
            source.clip = _audioClips.GetRandom();
            source.PlayRestricted();
            
            // Set on every play because the follower may be disabled and would not move the source
            // itself.
            source.gameObject.transform.position = transform.position;

            // Advances in a cycle; with _sourceCount 2, successive plays use sources 0, 1, 0, 1,
            // restarting whichever one played two calls earlier.
            _currentSoundIndex = (_currentSoundIndex + 1) % _sourceInstances.Length;
        }

        private void TryInstantiateAudioSources()
        {
            if (NetworkServer.active)
            {
                return;
            }

            _sourceInstances = new AudioSource[_sourceCount];
			
			for (var i = 0; i < _sourceCount; i++)
			{
				AudioSource source;
				
                SoundHelper.InstantiateTo(_sourceTemplate, out source, gameObject);

				InitializeAndDisableSource(source);

				_sourceInstances[i] = source;
			}
        }

        private void InitializeAndDisableSource(AudioSource source)
        {
			// Unparented so that the source does not depend on this object's hierarchy; the
			// follower, left disabled until Play, does the tracking instead.
			source.transform.parent = null;
			

			var follower = source.gameObject.GetComponentAlways<ObjectFollower>();

			follower.FollowingTransform = transform;

			follower.enabled = false;

            source.gameObject.SetActive(false);
		}
    }
}
