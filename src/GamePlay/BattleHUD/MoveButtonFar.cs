using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Assets.Scripts.Common;

namespace GamePlay.BattleHUD
{
    /// <summary>
    /// Far-range move button that is shown only for a sphere at least two moves away and sends that
    /// move count when released.
    /// </summary>
    public class MoveButtonFar : MoveButtonBase
    {
        private int _targetMovementsCount = 1;
        
        public override void OnTouchUp()
        {
            if (Direction == Network.MoveData.Direction.Left)
            {
                _playerController.MoveLeftUp(_targetMovementsCount);
            }
            else
            {
                _playerController.MoveRightUp(_targetMovementsCount);
            }
        }

        protected override bool NeedReset(int movementsCount)
        {
            // Any sphere one move away on this side makes UpdateCollectables reset this button,
            // which hides it.
            return movementsCount < 2;
        }

        protected override bool UpdateForCollectable(int movementsCount)
        {
            if (movementsCount > 1)
            {
                // OnTouchUp sends this count, and the animator gets one less: for example, 3 moves
                // sets ConsumableDistance to 2.
                _targetMovementsCount = movementsCount;
                gameObject.SetActive(true);
                _animator.SetInteger("ConsumableDistance", _targetMovementsCount - 1);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void Reset()
        {
            base.Reset();
            _targetMovementsCount = 1;
            gameObject.SetActive(false);
        }
    }
}
