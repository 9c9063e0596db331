/*
 * Shows one currency amount, an icon with a count label, or a rating figure. When money checking
 * is on and an Animator is set, it watches the user's balance in that currency and sets the
 * animator's "State" to the colour index (0 or 1) when the amount is covered, or 2 when it is not.
 * SetState is a second path to the same parameter, held back until the Animator reports it is
 * initialized. Awake caches the rect and storage, Initialize or InitializeRating fills the
 * content, OnEnable redraws and rebuilds the state stream, and OnDisable drops both subscriptions.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.Common
{
    [RequireComponent(typeof(RectTransform))]
    public class ResourceItem : MonoBehaviour
    {
        /// <summary>
        /// Animator "State" values past the colour states 0 and 1 and the not-enough state 2.
        /// </summary>
        public enum ResourceItemState
        {
            Check = 3
        }

        [FormerlySerializedAs("icon")] [SerializeField] private Image _icon;
        [SerializeField] private string _countPrefix;

        [FormerlySerializedAs("countLabel")] [SerializeField] private Text _countLabel;
        [SerializeField] private Sprite _ratingSprite;
        [SerializeField] private Animator _animator;

        [NotNull]
        public RectTransform RectTransform { get; private set; }

        private bool _checkUserMoneyCount;
        /// <summary>
        /// -1 makes the first UpdateCount write the label, unless that count is itself -1.
        /// </summary>
        private int _previousCount = -1;
        private ServerSide.UserInfo _userInfo;
        private int _colorIndex;
        private CompositeDisposable _subscription;
        private UserInfo.MoneyCount _money;
        private int _count;
        private int _moneyCode;
        private bool _isRating;
        private readonly UnityBehavior<int> _currentStateIndex = new UnityBehavior<int>(0);
        private readonly UnityBehavior<bool> _animatorInitialized = new UnityBehavior<bool>(false);
        private Storage _storage;

        private IDisposable _stateSubscription;

        private void Awake()
        {
            RectTransform = transform as RectTransform;
            _storage = Storage.GetStorage();
        }

        public void Initialize(int moneyCode, int count, bool checkUserMoneyCount = false)
        {
            _count = count;
            _moneyCode = moneyCode;
            _checkUserMoneyCount = checkUserMoneyCount;
            _isRating = false;
            UpdateView();
        }

        private void OnEnable()
        {
            // A rating item keeps its rating sprite and count; a currency redraw would replace
            // them with the money icon.
            if (!_isRating)
            {
                UpdateView();
            }
            Init();
        }

        private void UpdateView()
        {
            UpdateCount(_count);
            _icon.sprite = Money.GetMoneySprite(_storage, _moneyCode);

            _userInfo = UserInfo.GetUserInfo();
            // Balances are keyed by string code, so the numeric code is compared through its
            // decimal text.
            _money = _userInfo.Money.Find(moneyCount => moneyCount.Code == _moneyCode.ToString());

            if (_checkUserMoneyCount && _animator != null)
            {
                // Drops any earlier balance watch, so Initialize followed by OnEnable leaves one
                // handler.
                Utils.DisposeAndSetNull(ref _subscription);
                _subscription = new CompositeDisposable();
                _subscription.Add(_money.Count.Subscribe(newValue =>
                {
                    // With a price of 100, a balance of 80 gives state 2 and a balance of 120
                    // gives the colour index.
                    int stateValue = (newValue >= _count) ? _colorIndex : 2;
                    if (_animator != null)
                    {
                        _animator.SetInteger("State", stateValue);
                    }
                }));
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscription);
            Utils.DisposeAndSetNull(ref _stateSubscription);
        }

        public void InitializeRating(int count)
        {
            _isRating = true;
            UpdateCount(count);
            _icon.sprite = _ratingSprite;
        }

        public void UpdateCount(int count)
        {
            if (_previousCount != count)
            {
                // The label is the prefix followed by the count, for example prefix "x" and count
                // 5 show "x5".
                _countLabel.text = _countPrefix + count;
                _previousCount = count;
            }
        }

        public void SetWhiteText(bool isWhite)
        {
            _colorIndex = isWhite ? 1 : 0;

            if (_animator != null)
            {
                // Uses the same affordability rule as the balance watch, so a colour change does
                // not hide the "not enough" state.
                int indexValue = !_checkUserMoneyCount || _checkUserMoneyCount && _money.Count.CurrentValue >= _count
                    ? _colorIndex
                    : 2;

                if (_animator != null)
                {
                    _animator.SetInteger("State", indexValue);
                }
            }
        }

        public void SetState(int stateIndex)
        {
            // Goes into the stream combined in Init and reaches the animator only after the
            // animator-ready signal.
            _currentStateIndex.OnNext(stateIndex);
        }

        private void Init()
        {
            // Dropped before rebuilding, so each enable keeps a single state stream.
            Utils.DisposeAndSetNull(ref _stateSubscription);

            if (_animator != null)
            {
                WaitForAnimatorInitialization();
            }

            // CombineLatest emits only after both sources have emitted. The first source emits a
            // single 0, once the ready flag turns true, so every later result is just the latest
            // state index.
            _stateSubscription = Observable.CombineLatest((a, b) => a + b, _animatorInitialized.First(val => val).Select(_ => 0),
                _currentStateIndex)
                .Subscribe(UpdateState);
        }

        private void UpdateState(int stateIndex)
        {
            // Writes the same parameter as UpdateView and SetWhiteText, so whichever writes last
            // decides the state.
            _animator.SetInteger("State", stateIndex);
        }

        private void WaitForAnimatorInitialization()
        {
            // Resetting to false makes each enable wait again for the Animator.
            _animatorInitialized.OnNext(false);
            StartCoroutine(WaitForAnimatorInitializationRoutine());
        }
     
        private IEnumerator WaitForAnimatorInitializationRoutine()
        {
            // Polls once per frame until the Animator is initialized.
            while (!_animator.isInitialized)
            {
                yield return null;
            }

            _animatorInitialized.OnNext(true);
        }
    }
}
