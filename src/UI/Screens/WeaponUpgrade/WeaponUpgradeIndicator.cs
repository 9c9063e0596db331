/*
 * Sets a boolean on a legacy animator, named by _newStateAnimatorKey, to true when at least one of
 * the user's weapons has an upgradable skill other than LEVEL that the user can afford in money.
 * The value is recomputed on the shown-state and stat-update signals and whenever the user's
 * weapon list changes, and only while the component is enabled. OnEnable creates the subscriptions
 * and OnDisable disposes them.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using System.Linq;
using UnityEngine;
using Yarx.Subjects;
using CompositeDisposable = Yarx.CompositeDisposable;

namespace UI.Screens.WeaponUpgrade
{
    [RequireComponent(typeof(LegacyAnimator))]
    public class WeaponUpgradeIndicator : MonoBehaviour
    {
        [SerializeField] private string _newStateAnimatorKey = "isNew";
        private LegacyAnimator _animator;
        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
            // The user info is cached once in Awake and reused by every recalculation.
            _userInfo = UserInfo.GetUserInfo();
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("ArmorInfo.shownStateChagned", UpdateNewIndicatorState),
                CommandsStreams.Main.Subscribe("UpgradeStatRow.UpdateStat", UpdateNewIndicatorState),
                _userInfo.AllWeapons.Subscribe(OnUserWeaponsChanged)
            };
        }

        private void OnUserWeaponsChanged(ReactiveListCommand command, WeaponInfo[] weapons)
        {
            UpdateNewIndicatorState();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdateNewIndicatorState()
        {
            _animator.SetBool(_newStateAnimatorKey, HasWeaponUpgrade());
        }

        private bool HasWeaponUpgrade()
        {
            return _userInfo.AllWeapons.Any(weaponInfo =>
            {
                // Only money is checked here, not weapon experience; a weapon with no such skills
                // never counts.
                var weaponUpgradableSkillsWitoutDps = WeaponInfo.WeaponSkills.ToList().FindAll((skillId) => weaponInfo.Item.IsUpgradableSkill(skillId) && skillId != "LEVEL");
                return weaponUpgradableSkillsWitoutDps.Any(skillName => weaponInfo.Item.GetSkill(skillName).IsEnoughMoneyForUpgrade(_userInfo, weaponInfo));
            });
        }
    }
}
