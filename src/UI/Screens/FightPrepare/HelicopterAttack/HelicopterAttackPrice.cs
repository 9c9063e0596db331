/*
 * Shows the helicopter attack price, meaning its currency icon and amount, from storage settings.
 * It sets the animator's "CostState" to premium, affordable or insufficient. The state is
 * recomputed on enable and whenever premium end time or the balance of that currency changes.
 */
using Common.AnimationUtils;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public class HelicopterAttackPrice : MonoBehaviour
    {
        [SerializeField] private Image _resourceIcon;
        [SerializeField] private Text _respourceAmount;
        [SerializeField] private AnimatorWrapper _animator;

        private void Awake()
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var helicopterAttackPrice = storage.BaseDefenseSettings.HelicopterAttackPrice;

            _resourceIcon.sprite = helicopterAttackPrice.Data.MoneyType.LoadSmallIconSprite();
            // The icon and amount are set once in Awake and are not refreshed if the settings
            // change later.
            _respourceAmount.text = helicopterAttackPrice.Data.Money.ToString();

            // WhileAlive ties each subscription to this component's lifetime.
            userInfo.PremiumInfo.TimeEnd
                .Subscribe(_ => UpdateState())
                .WhileAlive(this);

            userInfo.GetMoney(helicopterAttackPrice.Data.MoneyType.Code).Count
                .Subscribe(_ => UpdateState())
                .WhileAlive(this);
        }

        private void UpdateState()
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var helicopterAttackPrice = storage.BaseDefenseSettings.HelicopterAttackPrice;

            // Premium takes precedence over the balance check.
            if (userInfo.HasPremium())
            {
                _animator.SetInteger("CostState", (int) ResourcesCostViewController.CostState.Premium);
            }
            else
            {
                var money = userInfo.GetMoney(helicopterAttackPrice.Data.MoneyType.Code);
                // A balance equal to the price counts as enough: with price 50 and balance 50 the
                // state is Regular, and with 49 it is RegularInsufficient.
                _animator.SetInteger("CostState",
                    money.Count.CurrentValue >= helicopterAttackPrice.Data.Money
                        ? (int) ResourcesCostViewController.CostState.Regular
                        : (int) ResourcesCostViewController.CostState.RegularInsufficient);
            }
        }

        private void OnEnable()
        {
            UpdateState();
        }
    }
}
