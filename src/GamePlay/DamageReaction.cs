using Network.Client;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// On a unit: a hit that takes at least MinDamagePercent of its health plays the reaction
    /// trigger of its animator while it stays alive.
    /// </summary>
    public class DamageReaction : MonoBehaviour
    {
        [SerializeField]
        private float _minDamagePercent;

        [SerializeField]
        private string _trigger = "Hit";

        [SerializeField]
        private Animator _animator;

        public void Invoke(float damagePercent, bool isAlive, Collider hitCollider, Player target)
        {
            if (!isAlive || damagePercent < _minDamagePercent)
            {
                return;
            }

            var animator = _animator != null ? _animator : GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetTrigger(_trigger);
            }
        }
    }
}
