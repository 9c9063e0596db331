/*
 * Animator state behaviour that switches the unit's active consumable to Knife. It does so on
 * entering the state, or after a configured delay that is counted down with game time in
 * OnStateUpdate. A _time near zero means immediately. The delayed switch happens once, because
 * updates return early after the timer reaches zero.
 */
using ServerSide.Time;
using UnityEngine;

namespace Network.Client.Consumable
{
    public class HideWeaponAnimation : StateMachineBehaviour
    {
        [SerializeField]
        private float _time;
        private float _timer;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(_time > Mathf.Epsilon)
            {
                _timer = _time;
            }
            else
            {
                HideWeapon(animator);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(_timer <= 0)
            {
                return;
            }
            _timer -= GameTime.DeltaTime;
            if(_timer <= 0)
            {
                HideWeapon(animator);
            }
        }

        private void HideWeapon(Animator animator)
        {
            // Does nothing if the animator's object has no Unit.
            var unit = animator.gameObject.GetComponent<Unit>();
            if(unit != null)
            {
                unit.SetConsumableActive(ConsumableType.Knife);
            }
        }
    }
}
