/*
 * Shows the outcome of a helicopter attack: it sets the animator's failure and immediate states
 * and, only on success, lists one result item per destroyed squad.
 */
using System.Collections.Generic;
using Common.AnimationUtils;
using ServerData;
using ServerSide;
using UnityEngine;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public class HelicopterAttackResultScreen : MonoBehaviour
    {
        [SerializeField] private AnimatorWrapper _animator;
        [SerializeField] private ContainerManager _containerManager;

        public void Init(bool attackSucceeded, IEnumerable<EnemyBaseInfo.BaseSquadInfo> destroyedUnits, bool immediate)
        {
            // The list is cleared before the failure early return, so a failed result never shows
            // rows left over from an earlier Init.
            _containerManager.Clear();

            SetAttackSuccessState(attackSucceeded, immediate);

            if (!attackSucceeded) return;

            var storage = Storage.GetStorage();
            _containerManager.FillWithItems(destroyedUnits,
                (unitInfo, go) => go.GetComponent<HelicopterAttackResultItem>().Init(storage, unitInfo));
        }

        private void SetAttackSuccessState(bool attackSucceeded, bool immediate)
        {
            _animator.SetBool("isFailed", !attackSucceeded);
            // The trigger is reset when the result is not immediate, so an immediate trigger left
            // from an earlier call cannot skip this animation.
            if (immediate)
            {
                _animator.SetTrigger("immediate");
            }
            else
            {
                _animator.ResetTrigger("immediate");
            }
        }
    }
}
