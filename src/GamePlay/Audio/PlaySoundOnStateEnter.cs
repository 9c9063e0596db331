/*
 * An animator state behaviour that plays a sound each time its state is entered and stops looping
 * sounds when the state exits. The audio source is created from the prefab under the animator's
 * transform on first entry and reused after that. It is destroyed when this behaviour is
 * destroyed.
 */
using UnityEngine;

namespace GamePlay.Audio
{
    public class PlaySoundOnStateEnter : StateMachineBehaviour
    {
        [SerializeField]
        private AudioSource _audioSourcePrefab;

        private AudioSource _audioSourceInstance;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            if (_audioSourceInstance == null)
            {
                _audioSourceInstance = Instantiate(_audioSourcePrefab, animator.transform, false);
            }

            _audioSourceInstance.PlayRestricted();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            // Only looping sources are stopped, so one-shot sounds finish playing after the state
            // ends.
            if (_audioSourceInstance != null
                && _audioSourceInstance.loop)
            {
                _audioSourceInstance.StopRestricted();
            }
        }

        private void OnDestroy()
        {
            if (_audioSourceInstance != null)
            {
                Destroy(_audioSourceInstance.gameObject);
                _audioSourceInstance = null;
            }
        }
    }
}
