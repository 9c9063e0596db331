using UnityEngine;

namespace GamePlay.BattleHUD
{
    /// <summary>
    /// Plays a HUD element's animations by name: each name is a trigger of its animator.
    /// </summary>
    public class AnimationMachine : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        public void PlayByTag(string tag)
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            if (_animator != null)
            {
                _animator.SetTrigger(tag);
            }
        }

        public void PlayByTag(ButtonPlay tag)
        {
            PlayByTag(tag.ToString());
        }
    }
}
