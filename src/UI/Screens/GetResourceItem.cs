/*
 * Animates one reward tile in the resource popup. An Init method picks the tile kind through the
 * animator's ItemState integer. For money it also sets the icon, its rotation and an outline
 * curve, and Update then counts the label up from zero to the reward while the outline alpha loops
 * along that curve. The tile flagged as last sends the reward-counting sound stop once, either
 * when its count completes or when it is disabled. The animation-driven OnShowNext raises
 * EVENT_SHOW_NEXT so the popup can add its next tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using static CommandsStreams;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Bonus;
using static ServerData.Money;
using ServerSide;
using Tools;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Time = ServerSide.Time.GameTime;
using static BaseScene.SoundManager;

namespace UI.Screens
{
    public class GetResourceItem : MonoBehaviour
    {
        /// <summary>
        /// Raised by OnShowNext. GetResourcePopup listens for it to add the next tile.
        /// </summary>
        public const string EVENT_SHOW_NEXT = "GetResourceItem.eventShowNext";

        [SerializeField]
        [Header("References")]
        private Image _picture;
        [SerializeField]
        private Text _countLabel;
        [SerializeField]
        private Text _capacityLabel;

        [SerializeField]
        [Header("Increment settings")]
        private float _maxIncrementDuration;
        [SerializeField]
        private int _minIncrementPerSecond;

        [SerializeField]
        private Animator _animator;
                    
        [SerializeField]
        [Header("Resources settings"), NotNull]
        private MoneySpriteSettings[] _spriteSettings;

        /// <summary>
        /// Values are cast to int and written to the animator's ItemState parameter, so their order
        /// has to match the animator's states.
        /// </summary>
        public enum State
        {
            Money,
            Technology,
            Stash,
            Item,
            Premium,
            Exp,
            Draft,
        }

        private const string VALUE_STATE = "ValueState";

        /// <summary>
        /// Visual settings for each currency, matched by Code in the money Init.
        /// </summary>
        [Serializable]
        public class MoneySpriteSettings : IResourceItemRotationInfo
        {
            public AdminInfo.MoneyCodes Code = AdminInfo.MoneyCodes.MoneyCodeBio;

            public float Rotation;
            public AnimationCurve OutlineAlphaAnimation;

            AdminInfo.MoneyCodes IResourceItemRotationInfo.Code
            {
                get { return Code; }
            }

            float IResourceItemRotationInfo.Rotation
            {
                get { return Rotation; }
            }
        }

        /// <summary>
        /// _money stays null for tiles that are not money, so Update skips the count-up for them.
        /// </summary>
        private MoneyStruct _money;
        private float _timer;
        private float _incrementSpeed;
        /// <summary>
        /// This is the fractional amount shown so far; the label displays it truncated.
        /// </summary>
        private float _currentCount;

        private AnimationCurve _outlineAlphaAnimation;
        /// <summary>
        /// _isLast marks the tile that stops the reward-counting sound. _isSoundStopped makes sure
        /// that stop is sent only once.
        /// </summary>
        private bool _isLast;
        private bool _isSoundStopped;

        public void Init([NotNull] BonusItem item)
        {
            SetAnimator("ItemState", State.Item);
            _picture.sprite = item.Id.LoadSprite();
            // A linear curve from 1 to 1 keeps the outline alpha fixed at 1.
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
        }

        public void Init([NotNull] Technology technology)
        {
            // A technology tile counts as last. Because _money is null, Update then calls
            // TryStopSound every frame until the stop has been sent once.
            _isLast = true;
            SetAnimator("ItemState", State.Technology);
            _picture.sprite = AtlasManager.Load(technology.Picture);
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
        }

        public void InitAsStash()
        {
            SetAnimator("ItemState", State.Stash);
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
        }

        public void InitAsExp()
        {
            SetAnimator("ItemState", State.Exp);
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
        }

        public void InitAsPremium()
        {
            SetAnimator("ItemState", State.Premium);
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
            // This sends the same reward-counting event with false that TryStopSound sends.
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, false);
        }

        public void InitAsDraft()
        {
            SetAnimator("ItemState", State.Draft);
            _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
        }

        public void Init([NotNull] MoneyStruct money, [CanBeNull] Dictionary<int, int> currentMoney, bool isLast)
        {
            SetAnimator("ItemState", State.Money);
            _money = money;
            _isLast = isLast;
            // Cleared so the sound stop can be sent again for this money.
            _isSoundStopped = false;

            int moneyCode = _money.MoneyType.Code;

            _picture.sprite = ServerData.Money.GetMoneyRewardSprite(_money.Storage, moneyCode);

            // Settings match on the numeric money code. When no entry matches, the icon rotation
            // is reset and the outline stays at 1.
            var setting = _spriteSettings.Find(item => (int)item.Code == moneyCode);
            if (setting != null)
            {
                var euler = _picture.transform.rotation.eulerAngles;
                euler.z = setting.Rotation;
                _picture.transform.rotation = Quaternion.Euler(euler);
                _outlineAlphaAnimation = setting.OutlineAlphaAnimation;
            }
            else
            {
                _picture.transform.rotation = Quaternion.identity;
                _outlineAlphaAnimation = AnimationCurve.Linear(0, 1, 1, 1);
            }

            // The count-up finishes within _maxIncrementDuration but never runs slower than
            // _minIncrementPerSecond. For example, 500 money over 2 seconds gives 250 per second.
            // With a minimum of 50 per second, 10 money finishes in 0.2 seconds.
            _incrementSpeed = Mathf.Max(_minIncrementPerSecond, _money.Money/_maxIncrementDuration);
            _currentCount = 0;
            _countLabel.text = 0.ToString();
            // Capacity shows the balance before this reward. It is read from currentMoney when
            // given; otherwise it is the user's current count minus the reward, so 1200 held with
            // 200 rewarded shows 1000.
            _capacityLabel.text = currentMoney != null ? currentMoney[_money.MoneyType.Code].ToString() : (UserInfo.GetUserInfo().GetMoneyCount(_money.MoneyType.Code.ToString()) - _money.Money).ToString();
            _timer = 0;

            UpdateOutline();

            // ValueState encodes the two overflow flags: 0 for neither, 1 for warehouse only, 2
            // for helicopter only and 3 for both.
            if (!money.isHelicopterCapacityExceeded && !money.IsWarehouseExceeded)
            {
                SetAnimator(VALUE_STATE, 0);
                return;
            }

            if (!money.isHelicopterCapacityExceeded && money.IsWarehouseExceeded)
            {
                SetAnimator(VALUE_STATE, 1);
                return;
            }

            if (money.isHelicopterCapacityExceeded && !money.IsWarehouseExceeded)
            {
                SetAnimator(VALUE_STATE, 2);
                return;
            }

            SetAnimator(VALUE_STATE, 3);
        }

        private void Update()
        {
            _timer += Time.DeltaTime;

            UpdateOutline();

            if (_money == null)
            {
                TryStopSound();
                return;
            }

            if (_currentCount < _money.Money)
            {
                // Mathf.Min clamps the count so the label ends exactly at the reward. The int cast
                // truncates, so 249.8 shows as 249.
                _currentCount = Mathf.Min(_money.Money, _currentCount + _incrementSpeed * Time.DeltaTime);
                var count = (int) _currentCount;
                _countLabel.text = count.ToString();
            }
            else
            {
                TryStopSound();
            }
        }

        private void TryStopSound()
        {
            if (_isLast && !_isSoundStopped)
            {
                _isSoundStopped = true;
                CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, false);
            }
        }

        /// <summary>
        /// If the last tile is disabled before its count completes, it still sends the sound stop.
        /// </summary>
        private void OnDisable()
        {
            if (_isSoundStopped || !_isLast)
                return;

            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", SoundingProcessE.RewardCounting, false);
        }

        private void UpdateOutline()
        {
            // Mathf.Repeat wraps the timer into the curve's duration so the alpha loops. For
            // example, 2.5 s on a 1 s curve is evaluated at 0.5.
            var value = _outlineAlphaAnimation.Evaluate(Mathf.Repeat(_timer, _outlineAlphaAnimation.GetDuration()));
            _picture.material.SetFloat("_AMultiplier", value);
        }

        [UsedImplicitly]
        private void OnShowNext()
        {
            CommandsStreams.Main.OnNext(EVENT_SHOW_NEXT);
        }

        private void SetAnimator(string name, object state)
        {
            // state arrives boxed, so it must hold an int or an int-based enum, or the unboxing
            // cast throws.
            _animator.SetInteger(name, (int)state);
        }
    }
}
