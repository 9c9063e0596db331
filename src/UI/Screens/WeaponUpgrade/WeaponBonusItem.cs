/*
 * Shows one experience-unlocked bonus of a weapon and lets the player claim it. Init binds to the
 * weapon's experience and to the bonus's received flag, and both streams call UpdateAnimator,
 * which writes GetBonusState to the animator. OnClick does nothing once the bonus is received.
 * With enough experience it calls ApplyBonus, which sends WeaponBonusSetCommand and broadcasts
 * EVENT_BONUS_APPLIED. Otherwise it opens the experience exchange screen with the missing amount.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using static ServerData.Item;

namespace UI.Screens.WeaponUpgrade
{
    public class WeaponBonusItem : MonoBehaviour
    {
        /// <summary>
        /// Formats the label as current/required experience.
        /// </summary>
        private const string EXP_TEMPLATE = "{0}/{1}";

        /// <summary>
        /// Name of the animator integer parameter that receives a BonusState cast to int.
        /// </summary>
        private const string ANIMATOR_BONUS_STATE_INT = "BonusState";
        public const string EVENT_BONUS_APPLIED = "WeaponBonusItem.bonusApplied";

        /// <summary>
        /// Written as ints in declaration order: InProgress is 0, WaitReceiving 1, Received 2.
        /// </summary>
        public enum BonusState
        {
            InProgress,
            WaitReceiving,
            Received
        }
        
        [SerializeField] private Text _requiredExp;
        [SerializeField] private Text _bonusValue;
        [SerializeField] private Image _bonusIcon;
        [SerializeField] private Image _weaponExperienceIcon;
        [SerializeField] private Image _progress;

        private CompositeDisposable _subscriptions;
        private int _bonusExp;
        private WeaponInfo _weaponInfo;
        private int _bonusIndex;
        private UnityBehavior<bool> _isRecieved;
        private UnityBehavior<int> _currentExperience;

        public void Init(WeaponInfo weaponInfo, int bonusIndex, Sprite weaponExpIcon)
        {
            _bonusIndex = bonusIndex;
            _weaponInfo = weaponInfo;
            _currentExperience = _weaponInfo.Data.WeaponExperience;
            // The status lookup and the command use bonusIndex + 1, while the Bonuses array is
            // read with bonusIndex itself.
            _isRecieved = _weaponInfo.Data.WeaponBonusStatuses.GetWeaponBonusStatus(bonusIndex + 1);

            var weaponBonus = weaponInfo.ItemWeapon.Bonuses[bonusIndex];

            _bonusExp = weaponBonus.Exp;
            
            // Old subscriptions are disposed so a repeated Init leaves only the current weapon's
            // streams bound.
            _subscriptions?.Dispose();

            _subscriptions = new CompositeDisposable
            {
                _currentExperience.Subscribe(OnExperienceUpdated),
                _isRecieved.Subscribe(UpdateBonusItemStatus)
            };

            _weaponExperienceIcon.sprite = weaponExpIcon;
            _bonusValue.text = weaponBonus.Value.ToString();
            _bonusIcon.sprite = weaponBonus.Skill.LoadIconSprite();
        }

        private void OnDisable()
        {
            _subscriptions?.Dispose();
            _subscriptions = null;
        }

        private void OnExperienceUpdated(int weaponExperience)
        {
            // The fill ratio is not capped, but the label is. With 150 experience and 100
            // required, the fill is 1.5 and the text reads "100/100".
            _progress.fillAmount = (float) weaponExperience/_bonusExp;
            _requiredExp.text = Utils.F(EXP_TEMPLATE, Mathf.Min(weaponExperience, _bonusExp), _bonusExp);
            UpdateAnimator();
        }

        private void UpdateBonusItemStatus(bool isReceived)
        {
            UpdateAnimator();
        }

        private void UpdateAnimator()
        {
            // Needs an Animator on the same GameObject; GetComponent is called on each update.
            GetComponent<Animator>().SetInteger(ANIMATOR_BONUS_STATE_INT, (int)GetBonusState());
        }

        public BonusState GetBonusState()
        {
            // A received bonus reports Received regardless of experience.
            if (_isRecieved.CurrentValue)
            {
                return BonusState.Received;
            }

            return _currentExperience.CurrentValue < _bonusExp 
                ? BonusState.InProgress 
                : BonusState.WaitReceiving;
        }

        public void OnClick()
        {
            var state = GetBonusState();
            if (state == BonusState.Received)
            {
                return;
            }

            if (state == BonusState.WaitReceiving)
            {
                ApplyBonus();
                return;
            }

            // Missing experience, e.g. 100 required and 40 current gives 60, passed wrapped to the
            // exchange screen with the weapon.
            var requiredExpCount = new Utils.Wrapper<int>(_bonusExp - _currentExperience.CurrentValue);

            UIManager.OpenScreen(ScreenType.ExchangeWeaponExperience, new object[] {_weaponInfo, requiredExpCount}.WrapToContext(), false);
        }

        public void ApplyBonus()
        {
            // Repeats the state check so a direct call cannot claim a bonus that is not ready.
            if (GetBonusState() != BonusState.WaitReceiving)
            {
                return;
            }

            var setCommand = new WeaponBonusSetCommand(_weaponInfo.Item.Id, _bonusIndex + 1)
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) setCommand);
            // Broadcast right after sending, without waiting for the server's reply.
            CommandsStreams.Main.OnNext(EVENT_BONUS_APPLIED);
        }
    }
}
