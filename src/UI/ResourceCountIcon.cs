/*
 * Shows a price as a money icon and a count, and tints it through an Animator according to whether
 * the user can afford it. SetPrice stores the price and redraws right away only while the object
 * is active; otherwise OnEnable redraws from the stored values. Each redraw can subscribe to the
 * user's balance in that currency so the tint follows later balance changes, and disabling drops
 * that subscription.
 */
using System;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Assets.Scripts.Common;

namespace UI
{
    public class ResourceCountIcon : MonoBehaviour
    {
        public Image Icon;
        public Text Count;
        internal bool ObserveUserResourceCount = true;

        bool _isEnoughMoney;
        MoneyType _moneyType;
        int _count;
        CompositeDisposable _subscription;
        Func<bool> _isTrueForAll;

        internal void SetPrice(int count, MoneyType moneyType, bool isEnoughMoney, Func<bool> isTrueForAll = null)
        {
            _count = count;
            _moneyType = moneyType;
            _isEnoughMoney = isEnoughMoney;
            _isTrueForAll = isTrueForAll;
            if (gameObject.activeInHierarchy)
            {
                UpdateView(_count, _moneyType, _isEnoughMoney, _isTrueForAll);
            }
        }
        
        void OnEnable()
        {
            UpdateView(_count, _moneyType, _isEnoughMoney, _isTrueForAll);
        }

        void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        private void UpdateView(int count, MoneyType moneyType, bool isEnoughMoney, Func<bool> isTrueForAll)
        {
            // Nothing is drawn until SetPrice has supplied a money type.
            if (moneyType == null)
            {
                return;
            }
            var sprite = moneyType.LoadSmallIconSprite();
            Icon.sprite = sprite;
            Count.text = count.ToString();

            var animator = GetComponent<Animator>();
            // Without an Animator the icon and count are set, but no tint is applied and no
            // balance subscription is made.
            if (animator == null)
                return;

            if (isTrueForAll == null)
            {
                animator.SetBool("isRed", !isEnoughMoney);
            }
            else
            {
                // ResState 2 means not enough money, 1 means enough money and isTrueForAll
                // returned true, and 0 covers the rest.
                animator.SetInteger("ResState", !isEnoughMoney ? 2 : isTrueForAll() ? 1 : 0);
            }

            // The previous balance subscription is dropped so each redraw leaves at most one.
            Utils.DisposeAndSetNull(ref _subscription);

            if (!ObserveUserResourceCount)
            {
                return;
            }

            _subscription = new CompositeDisposable();
            // The balance entry is matched by the money type's code converted to a string.
            var moneyCount = UserInfo.GetUserInfo().Money.Find(moneyCount1 => moneyCount1.Code == moneyType.Code.ToString());

            _subscription.Add(moneyCount.Count.Subscribe((newValue) =>
            {
                if (isTrueForAll == null)
                {
                    // Compares against the _count field, so a later SetPrice changes the threshold
                    // this handler uses.
                    animator.SetBool("isRed", newValue < _count);
                }
                else
                {
                    animator.SetInteger("ResState", newValue < _count ? 2 : isTrueForAll() ? 1 : 0);
                }
            }));
        }
    }
}
