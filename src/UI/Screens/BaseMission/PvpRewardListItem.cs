/*
 * Shows one reward slot of a PvP reward list, which is a rating entry and, when money is given, a
 * resource entry, each taken from a pool of the reward prefab and placed under its own container.
 * It also sets the Animator integer "ItemState" to show the default, selected or completed look.
 * SetReward hides the old entries before building new ones. SetCompleted only hides them and
 * switches the state. Hidden entries are deactivated with SetActive(false) and are not destroyed.
 */
using GamePlay;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class PvpRewardListItem : MonoBehaviour
    {
        /// <summary>
        /// Cast to int for the "ItemState" animator parameter, so the order matters: Default is 0,
        /// Selected is 1 and Completed is 2.
        /// </summary>
        enum State
        {
            Default,
            Selected,
            Completed
        }

        [SerializeField] GameObject _ratingContainer;
        [SerializeField] GameObject _resourceContainer;
        [SerializeField] GameObject _rewardPrefab;

        Animator _animator;

        readonly InstancePool _pool = new InstancePool();

        /// <summary>
        /// Looks up the Animator on first use and keeps it, so later state changes skip
        /// GetComponent.
        /// </summary>
        Animator Animator => _animator ?? (_animator = GetComponent<Animator>());

        public void SetReward(Money.MoneyStruct money, bool selected)
        {
            SetAnimatorState(selected ? State.Selected : State.Default);

            var storage = Storage.GetStorage();
            // The rating shown is half of RatingBase, rounded down. For example, a RatingBase of
            // 25 gives 12.5, which becomes 12.
            var currentMoneyRewardMultiplier = Mathf.FloorToInt(storage.FightSettings.RatingBase * 0.5f);

            // Must run before the new entries are created, because it deactivates every child of
            // both containers and would hide the fresh ones too.
            ResetReward();

            var ratingItem = CreateResourceItem(_ratingContainer, selected);
            ratingItem.InitializeRating(currentMoneyRewardMultiplier);
            
            if (money != null)
            {
                var userinfo = UserInfo.GetUserInfo();
                var rewardMultiplier = userinfo.GetCurrentRewardMultiplier();
                // Only scalable money types get the user's reward multiplier, and the result is
                // floored. For example, 101 at 1.5 gives 151.5, which becomes 151, while a
                // non-scalable type stays 101.
                var multiplier = money.MoneyType.Scalable ? rewardMultiplier : 1f;
                var moneyRewardAmount = Mathf.FloorToInt(money.Money * multiplier);
                var resourceItem = CreateResourceItem(_resourceContainer, selected);
                
                resourceItem.Initialize(money.MoneyType.Code, moneyRewardAmount, false);
            }
        }

        public void SetCompleted()
        {
            ResetReward();
            SetAnimatorState(State.Completed);
        }

        void ResetReward()
        {
            var containers = new[] {_ratingContainer, _resourceContainer};
            foreach (var c in containers)
            {
                foreach (Transform item in c.transform)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        void SetAnimatorState(State state)
        {
            Animator.SetInteger("ItemState", (int) state);
        }

        ResourceItem CreateResourceItem(GameObject parent, bool isSelected)
        {
            // Puts the pooled instance under the container with worldPositionStays false, so it
            // keeps its local layout, and uses white text when the item is selected.
            var go = _pool.Get<ResourceItem>(_rewardPrefab);
            go.transform.SetParent(parent.transform, false);
            go.SetWhiteText(isSelected);

            return go;
        }
    }
}
