/*
 * Every _interval seconds of GameTime, writes a random integer into one Animator parameter, using
 * the assigned Animator or else the one on the same object.
 */
using ServerSide.Time;
using UnityEngine;

namespace GamePlay
{
    public class RandomAnimatorSetter : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _interval;

        [SerializeField]
        private string _animatorParamName;

        [SerializeField]
        private int _randomValueMin;

        [SerializeField]
        private int _randomValueMax;

        private float _nextUpdateTime;

        private void Start()
        {
            _animator = _animator ?? (_animator = GetComponent<Animator>());
            // The first write happens one interval after Start, not at once.
            _nextUpdateTime = GameTime.Time + _interval;
        }

        private void Update()
        {
            if ((_animator == null) || GameTime.Time < _nextUpdateTime)
            {
                return;
            }

            _nextUpdateTime = GameTime.Time + _interval;
            // The int overload of Random.Range excludes the maximum: with min 0 and max 3, the
            // values are 0, 1 or 2.
            _animator.SetInteger(_animatorParamName, Random.Range(_randomValueMin, _randomValueMax));
        }
    }
}
