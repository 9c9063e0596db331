/*
 * Drives an 'isNew' flag on a legacy animator. The flag is on when any armor has not yet been
 * shown in the upgrade screen, or when the equipped armor has an upgrade the user can buy. It is
 * recomputed whenever the shown state changes, a stat row updates or the armor list changes. These
 * subscriptions live from OnEnable to OnDisable.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.ArmorUpgrade
{
    [RequireComponent(typeof(LegacyAnimator))]
    public class NewArmorIndicator : MonoBehaviour
    {
        [SerializeField] private string _newStateAnimatorKey = "isNew";

        private LegacyAnimator _animator;
        private Yarx.CompositeDisposable _subscriptions;
        
        private UserInfo _userInfo;
        
        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
            _userInfo = UserInfo.GetUserInfo();
        }

        private void OnEnable()
        {
            // All three sources trigger the same full recompute, so the order or count of events
            // does not change the result.
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("ArmorInfo.shownStateChagned", UpdateNewIndicatorState),
                CommandsStreams.Main.Subscribe("UpgradeStatRow.UpdateStat", UpdateNewIndicatorState),
                _userInfo.Armors.Subscribe(OnUserArmorsChanged)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnUserArmorsChanged(Yarx.Subjects.ReactiveListCommand command, ArmorInfo[] armors)
        {
            UpdateNewIndicatorState();
        }

        private void UpdateNewIndicatorState()
        {
            bool isAnyArmorWasNotOpenedInUpgradeScreen = false;
            
            // Stops at the first armor not yet shown; an empty list leaves this part false.
            for (int i = 0; i < _userInfo.Armors.Count; i++)
            {
                ArmorInfo armor = _userInfo.Armors[i];
                if (!armor.IsShownInUpgradeScreen())
                {
                    isAnyArmorWasNotOpenedInUpgradeScreen = true;
                    break;
                }
            }

            // The upgrade check on the equipped armor runs whatever the loop found, so either
            // condition alone turns the flag on.
            _animator.SetBool(_newStateAnimatorKey, isAnyArmorWasNotOpenedInUpgradeScreen || _userInfo.Armor.CanBuyUpgrade(_userInfo));
        }
    }
}
