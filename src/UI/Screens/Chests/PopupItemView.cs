/*
 * Drives one animated item cell in a reward or chest popup. Initialize resets all cached state and
 * hands out a PopupItemViewBuilder. Item showers and decorators then chain builder calls that
 * write sprites, labels and animator parameters into the view. Animator values are also cached in
 * fields so OnEnable can push them again. Two coroutines, a count-up of the labels and an outline
 * fade, run on the shared DoOnMainThread runner. When both the appear animation and the count have
 * finished, a composite trigger posts EVENT_SHOW_NEXT on the main command stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using ServerData;
using static ServerData.Money;
using static ServerData.PremiumSettings;
using ServerSide;
using ServerSide.Time;
using Tools;
using UI.Screens.InfoPopup;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.Chests
{
    public class PopupItemView : MonoBehaviour
    {
        /// <summary>
        /// Command posted on CommandsStreams.Main once the current item's animation and count-up
        /// have both finished.
        /// </summary>
        public const string EVENT_SHOW_NEXT = "PopupItemView.eventShowNext";

        /// <summary>
        /// Animator parameter names shared by the builder methods and OnEnable, which writes them
        /// again from the cached fields.
        /// </summary>
        public const string IS_PREVIEW_ANIMATION = "isPreview";
        public const string REWARD_STATE = "RewardState";
        public const string IS_PREMIUM_BONUS_ANIMATION = "isPremBonus";

        [SerializeField]
        [Header("References")]
        private Image _picture;
        [SerializeField]
        private List<Text> _countLabels;
        [SerializeField]
        private Text _capacityLabel;
        [SerializeField]
        private Image _grade;
        [SerializeField]
        private GameObject _dropChanceParent;
        [SerializeField]
        private Text _dropChance;
        [SerializeField]
        private Text _itemName;
        [SerializeField]
        private Text _duration;
        [SerializeField]
        private SetPhrase _premiumExtraLabel;
        /// <summary>
        /// Target length in seconds of the count-up; together with _minIncrementPerSecond it sets
        /// the counting speed in ShowCurrentCountCalculation.
        /// </summary>
        [SerializeField]
        [Header("Increment settings")]
        private float _maxIncrementDuration;
        [SerializeField]
        private int _minIncrementPerSecond;
        /// <summary>
        /// Per-money-type rotation and outline curve, looked up by money code in
        /// SetRotationAndOutlineAnimation; a missing entry means no rotation and a constant
        /// outline.
        /// </summary>
        [SerializeField]
        [Header("Resources settings")]
        private MoneySpriteSettings[] _spriteSettings;
        [SerializeField]
        private Animator _animator;
        /// <summary>
        /// Info popups open only while the top screen is in this list; it starts empty, so none
        /// open unless it is filled in the inspector.
        /// </summary>
        [SerializeField] private List<ScreenType> _screensWithAllowedInfoPopups = new List<ScreenType>();

        /// <summary>
        /// Screen and context to open on tap; null means tapping does nothing.
        /// </summary>
        private InformationPopupContext _informationPopupContext;
        private IDisposable _totalCountSubscription;
        /// <summary>
        /// Replaced on every reset so flags left by a previous item cannot fire show-next for the
        /// new one.
        /// </summary>
        private ShowNextItemCompositeTrigger _showNextItemCompositeTrigger;
        /// <summary>
        /// Handles of coroutines started on DoOnMainThread rather than on this view; each coroutine
        /// clears its own handle when it ends.
        /// </summary>
        private Coroutine _countCalculation;
        private Coroutine _outlineAnimation;

        /// <summary>
        /// Cached copies of animator parameters, re-applied in OnEnable.
        /// </summary>
        private bool _isExclusive;
        private bool _hasPremium;
        private bool _isReceivedByPremium;
        private bool _isReceivedByFakePremium;

        /// <summary>
        /// Turns on the premium bonus animation and counts as fake premium in the info popup's
        /// PremiumContext.
        /// </summary>
        public bool IsFake { get; private set; }

        private int _itemState;
        private bool _isPreview;
        private RewardState _rewardState;
        private string _itemNameValue;
        
        /// <summary>
        /// IsFake is assigned after ResetItemState because the reset clears it.
        /// </summary>
        public PopupItemViewBuilder Initialize(MonoBehaviour initiator, bool isFake)
        {
            ResetItemState();
            IsFake = isFake;
            return new PopupItemViewBuilder(this, initiator);
        }

        /// <summary>
        /// Animator.Rebind returns the animator to its default state and parameters, which match
        /// the cleared fields. The drop chance stays hidden until ShowDropChance turns it on.
        /// </summary>
        private void ResetItemState()
        {
            ForceCalculation = false;
            _isExclusive = _hasPremium = _isReceivedByPremium = false;
            _itemState = 0;
            _isPreview = false;
            _rewardState = RewardState.None;
            _itemNameValue = string.Empty;
            _outlineAnimation = _countCalculation = null;
            _informationPopupContext = null;

            IsFake = false;

            _totalCountSubscription.DisposeAndSetNull();
            _showNextItemCompositeTrigger.DisposeAndSetNull();
            _showNextItemCompositeTrigger = new ShowNextItemCompositeTrigger();

            _animator.Rebind();

            if (_dropChanceParent != null)
            {
                _dropChanceParent.SetActive(false);
            }
        }

        /// <summary>
        /// The coroutines belong to DoOnMainThread, so destroying this view would not stop them;
        /// they are stopped here, together with both subscriptions.
        /// </summary>
        private void OnDestroy()
        {
            if (_countCalculation != null)
            {
                DoOnMainThread.Instance.StopCoroutine(_countCalculation);
            }
            if (_outlineAnimation != null)
            {
                DoOnMainThread.Instance.StopCoroutine(_outlineAnimation);
            }
            _totalCountSubscription.DisposeAndSetNull();
            _showNextItemCompositeTrigger.DisposeAndSetNull();
        }

        /// <summary>
        /// When true, a running count-up jumps to its final value on its next frame, and a count-up
        /// started later skips counting.
        /// </summary>
        public bool ForceCalculation { get; set; }

        private void StartCountCalculation(int count)
        {
            _countCalculation = DoOnMainThread.Instance.StartCoroutine(ShowCurrentCountCalculation(count));
        }

        private void StartOutlineAnimation(AnimationCurve outlineAlphaCurve)
        {
            _outlineAnimation = DoOnMainThread.Instance.StartCoroutine(ShowOutlineAnimation(outlineAlphaCurve));
        }

        /// <summary>
        /// Counts the labels up from 0 to count. Speed is count / _maxIncrementDuration, but at
        /// least _minIncrementPerSecond. With a 2 s duration and a minimum of 10, count 1000 runs
        /// at 500 per second and takes 2 s, while count 5 runs at 10 per second and takes 0.5 s. A
        /// count of zero or less skips the loop.
        /// </summary>
        private IEnumerator ShowCurrentCountCalculation(int count)
        {
            // Holds back show-next until the final value has been written below.
            _showNextItemCompositeTrigger.ResetCountFinished();

            var currentCount = 0f;
            
            foreach (var label in _countLabels)
            {
                label.text = "0";
            }

            var incrementSpeed = Mathf.Max(_minIncrementPerSecond, count / _maxIncrementDuration);
            while (currentCount < count && !ForceCalculation)
            {
                // Mathf.Min keeps the last step from overshooting count.
                currentCount = Mathf.Min(count, currentCount + incrementSpeed * GameTime.DeltaTime);
                foreach (var label in _countLabels)
                {
                    label.text = ((int) currentCount).ToString();
                }
                yield return null;
            }
            
            // The exact final value is written whether the loop ended by reaching count or by
            // ForceCalculation.
            foreach (var label in _countLabels)
            {
                label.text = count.ToString();
            }

            _countCalculation = null;
            _showNextItemCompositeTrigger.SetCountFinished();
        }

        /// <summary>
        /// Drives the material's _AMultiplier from the curve over the curve's duration. It samples
        /// at elapsed time divided by duration, so 0.25 s into a 0.5 s curve samples at 0.5, and it
        /// finishes by writing the value at 1.
        /// </summary>
        private IEnumerator ShowOutlineAnimation(AnimationCurve outlineAlphaCurve)
        {
            var currentTime = 0f;
            var duration = outlineAlphaCurve.GetDuration();

            _picture.material.SetFloat("_AMultiplier", outlineAlphaCurve.Evaluate(currentTime));

            while (currentTime < duration)
            {
                currentTime += GameTime.DeltaTime;

                var alpha = outlineAlphaCurve.Evaluate(currentTime / duration);

                _picture.material.SetFloat("_AMultiplier", alpha);

                yield return null;
            }

            _picture.material.SetFloat("_AMultiplier", outlineAlphaCurve.Evaluate(1f));
            _outlineAnimation = null;
        }

        /// <summary>
        /// Pushes the cached values back, since an Animator's parameters can be lost while its
        /// object is disabled. The premium bonus flag is on for fake items as well as for items
        /// received by premium.
        /// </summary>
        private void OnEnable()
        {
            _animator.SetBool("isExclusive", _isExclusive);
            _animator.SetBool("isHavePrem", _hasPremium);
            _animator.SetInteger("ItemState", _itemState);
            _animator.SetBool(IS_PREVIEW_ANIMATION, _isPreview);
            _animator.SetInteger(REWARD_STATE, (int) _rewardState);
            _animator.SetBool(IS_PREMIUM_BONUS_ANIMATION, IsFake || _isReceivedByPremium);
        }

        /// <summary>
        /// Marks the animation side of the show-next trigger as done; if the count is done too,
        /// EVENT_SHOW_NEXT is posted.
        /// </summary>
        [UsedImplicitly]
        public void OnShowNext()
        {
            _showNextItemCompositeTrigger.SetAnimationFinished();
        }

        /// <summary>
        /// Opens the stored screen with a context holding the item context and a PremiumContext.
        /// The PremiumContext counts the item as fake premium if the view is fake or was flagged as
        /// received by fake premium.
        /// </summary>
        [UsedImplicitly]
        public void ShowInformationPopup()
        {
            if (_informationPopupContext != null && _screensWithAllowedInfoPopups.Contains(UIManager.GetTopScreen()))
            {
                var context = Utils.WrapToContext(new object[] {_informationPopupContext, new PremiumContext(IsFake || _isReceivedByFakePremium, _isReceivedByPremium)});
                UIManager.OpenScreen(_informationPopupContext.Type, context);
            }
        }

        /// <summary>
        /// The capacity label follows each value the subscription delivers; the subscription is
        /// disposed on reset and on destroy.
        /// </summary>
        private void SetTotalCount(UnityBehavior<int> count)
        {
            _totalCountSubscription = count.Subscribe(totalCount =>
            {
                if (_capacityLabel != null)
                {
                    _capacityLabel.text = totalCount.ToString();
                }
            });
        }

        /// <summary>
        /// Called only a frame after SetIsPreviewState on an active view, so SetItemName alone does
        /// not change the label.
        /// </summary>
        private void UpdateItemName()
        {
            if (_itemName != null)
            {
                _itemName.text = _itemNameValue;
            }
        }

        /// <summary>
        /// Emits EVENT_SHOW_NEXT whenever the latest animation and count flags are both true. The
        /// count flag starts true, so an item without a count-up waits only for its animation.
        /// ShowCurrentCountCalculation sets the count flag false until counting ends.
        /// </summary>
        private sealed class ShowNextItemCompositeTrigger : IDisposable
        {
            private IDisposable _subscription;
            private readonly UnityBehavior<bool> _onAnimationFinished = new UnityBehavior<bool>(false);
            private readonly UnityBehavior<bool> _onCountFinished = new UnityBehavior<bool>(true);

            public ShowNextItemCompositeTrigger()
            {
                _subscription = _onAnimationFinished
                    .CombineLatest(_onCountFinished, (animFinished, cntFinished) => animFinished && cntFinished)
                    .Where(allFinished => allFinished)
                    .Subscribe(_ =>
                    {
                        CommandsStreams.Main.OnNext(EVENT_SHOW_NEXT);
                    });
            }

            public void SetCountFinished()
            {
                _onCountFinished.OnNext(true);
            }

            public void ResetCountFinished()
            {
                _onCountFinished.OnNext(false);
            }

            public void SetAnimationFinished()
            {
                _onAnimationFinished.OnNext(true);
            }

            public void ResetAnimationFinished()
            {
                _onAnimationFinished.OnNext(false);
            }

            public void Dispose()
            {
                _subscription.DisposeAndSetNull();
            }
        }

        /// <summary>
        /// Each method changes the view and returns the same builder, so showers and decorators can
        /// chain calls. Initiator runs the one-frame-delayed work, so it must be active for that
        /// work to start.
        /// </summary>
        public class PopupItemViewBuilder
        {
            private PopupItemView _view;

            public MonoBehaviour Initiator { get; set; }
            public PopupItemViewBuilder(PopupItemView view, MonoBehaviour initiator)
            {
                _view = view;
                Initiator = initiator;
            }

            public PopupItemViewBuilder SetIcon(Sprite icon)
            {
                _view._picture.sprite = icon;
                return this;
            }

            public PopupItemViewBuilder SetGrade(WeaponsClass grade)
            {
                if (grade != null)
                {
                    _view._grade.sprite = grade.LoadIconSprite();
                }
                return this;
            }

            public PopupItemViewBuilder SetCurrentCount(string count)
            {
                foreach (var label in _view._countLabels)
                {
                    label.text = count;
                }
                return this;
            }

            public PopupItemViewBuilder SetCurrentCountCalculation(int count)
            {
                _view.StartCountCalculation(count);
                return this;
            }

            public PopupItemViewBuilder SetTotalMoneyCount(UnityBehavior<int> count)
            {
                _view.SetTotalCount(count);
                return this;
            }

            public PopupItemViewBuilder SetTotalLabel(string total)
            {
                if (_view._capacityLabel != null)
                {
                    _view._capacityLabel.text = total;
                }
                return this;
            }

            /// <summary>
            /// Stores the item type as an integer state. Update(0f) makes the animator evaluate the
            /// new value at once instead of on its next frame.
            /// </summary>
            public PopupItemViewBuilder SetItemState(PopupItemShower.Type state)
            {
                _view._itemState = (int) state;
                _view._animator.SetInteger("ItemState", _view._itemState);
                _view._animator.Update(0f);
                return this;
            }

            public PopupItemViewBuilder SetIsPreviewState(bool isPreview)
            {
                _view._isPreview = isPreview;
                _view._animator.SetBool(IS_PREVIEW_ANIMATION, _view._isPreview);
                _view._animator.Update(0f); // Do not remove it
                if (_view.isActiveAndEnabled) // Need to recalc position
                {
                    // On an inactive view this step is skipped and the name is not written.
                    Initiator.StartCoroutine(Utils.DoFrameLater(Initiator, _view.UpdateItemName));
                }
                return this;
            }

            /// <summary>
            /// hasText shows the premium extra label and fills it with the Count of the first chest
            /// bonus in premium settings; First() throws if that list is empty.
            /// </summary>
            public PopupItemViewBuilder SetRewardState(RewardState state, bool hasText)
            {
                _view._rewardState = state;
                _view._animator.SetInteger(REWARD_STATE, (int) _view._rewardState);
                _view._animator.Update(0f); // Do not remove it
                if (_view._premiumExtraLabel != null)
                {
                    _view._premiumExtraLabel.gameObject.SetActive(hasText);
                    if (hasText)
                    {
                        var chestPremiumBonus = Storage.GetStorage().PremiumSettings.ChestBonus.First().Count;
                        _view._premiumExtraLabel.UpdatePhrase(chestPremiumBonus);
                    }
                }
                return this;
            }

            public PopupItemViewBuilder SetItemName(string itemName)
            {
                _view._itemNameValue = itemName;
                return this;
            }

            /// <summary>
            /// The flag stays on until ResetItemState clears it when Initialize starts the next
            /// item.
            /// </summary>
            public PopupItemViewBuilder ShowExclusiveLabel()
            {
                _view._isExclusive = true;
                _view._animator.SetBool("isExclusive", true);
                return this;
            }

            /// <summary>
            /// Unlike the other label methods, this flag comes from whether the current user has
            /// premium, not from the item.
            /// </summary>
            public PopupItemViewBuilder ShowPremiumLabel()
            {
                _view._hasPremium = UserInfo.GetUserInfo().HasPremium();
                _view._animator.SetBool("isHavePrem", _view._hasPremium);
                return this;
            }

            public PopupItemViewBuilder ShowReceivedByPremiumLabel()
            {
                _view._isReceivedByPremium = true;
                _view._animator.SetBool(IS_PREMIUM_BONUS_ANIMATION, true);
                return this;
            }

            /// <summary>
            /// Touches no animator parameter; the flag is read only when the info popup is opened.
            /// </summary>
            public PopupItemViewBuilder ShowReceivedByFakePremiumLabel()
            {
                _view._isReceivedByFakePremium = true;
                return this;
            }

            /// <summary>
            /// chance is a percentage. Values under 0.0999 show as "&lt;0.1%". Other values get
            /// 0.0001 added against float error and are cut to one decimal: 12.34 gives 123 and
            /// shows "12.3%", while 5.0 gives 50, ends in 0 and shows "5%" with N0. Nothing happens
            /// if either drop chance object is missing.
            /// </summary>
            public PopupItemViewBuilder ShowDropChance(float chance)
            {
                if (_view._dropChanceParent == null || _view._dropChance == null)
                {
                    return this;
                }
                _view._dropChanceParent.SetActive(true);
                if (chance < 0.0999f)
                {
                    _view._dropChance.text = "<0.1%";
                }
                else
                {
                    var dropChance = (int) ((chance + 0.0001f) * 10);
                    float chanceValue = dropChance / 10.0f;
                    bool noFloat = (dropChance % 10) == 0;
                    _view._dropChance.text = chanceValue.ToString(noFloat ? "N0" : "N1") + "%" ;
                }

                return this;
            }

            public PopupItemViewBuilder SetForceCalculation()
            {
                _view.ForceCalculation = true;
                return this;
            }
            
            /// <summary>
            /// Sets the animator's ValueState to 1 when the warehouse is exceeded, else 0, one
            /// frame later through a coroutine on Initiator.
            /// </summary>
            public PopupItemViewBuilder ShowWarehouseRestriction(MoneyStruct money)
            {
                var animator = _view._animator;
                Initiator.StartCoroutine(Utils.DoFrameLater(Initiator, () =>
                {
                    animator.SetInteger("ValueState", money.IsWarehouseExceeded ? 1 : 0);
                }));
                return this;
            }
            
            /// <summary>
            /// Found settings set only the picture's z rotation, keeping x and y, and supply the
            /// outline curve. Without settings the rotation is reset and a flat curve holding 1
            /// from 0 to 1 is used, so the outline multiplier stays at 1.
            /// </summary>
            public PopupItemViewBuilder SetRotationAndOutlineAnimation(MoneyStruct money)
            {
                var spriteSettings = _view._spriteSettings.Find(item => (int) item.Code == money.MoneyType.Code);
                AnimationCurve outlineAnimationCurve;
                if (spriteSettings != null)
                {
                    var currentRotation = _view._picture.transform.rotation.eulerAngles;
                    currentRotation.z = spriteSettings.Rotation;
                    _view._picture.transform.rotation = Quaternion.Euler(currentRotation);
                    outlineAnimationCurve = spriteSettings.OutlineAlphaAnimation;
                }
                else
                {
                    _view._picture.transform.rotation = Quaternion.identity;
                    outlineAnimationCurve = AnimationCurve.Linear(0, 1f, 1, 1f);
                }

                _view.StartOutlineAnimation(outlineAnimationCurve);
                return this;
            }

            /// <summary>
            /// The context is passed unchanged to the opened screen; null is allowed, as
            /// PremiumPopupItemShower passes it.
            /// </summary>
            public PopupItemViewBuilder SetInformationScreen(ScreenType screen, object context)
            {
                _view._informationPopupContext = new InformationPopupContext {Type = screen, Context = context};
                return this;
            }

            /// <summary>
            /// premium picks the premium-days text, otherwise the days timer text; nothing happens
            /// without a duration label.
            /// </summary>
            public PopupItemViewBuilder SetDuration(TimeSpan duration, bool premium = false)
            {
                if (_view._duration != null)
                {
                    _view._duration.text = premium ? duration.ToPremiumDaysString() : duration.ToDaysTimerString();
                }

                return this;
            }
        }

        /// <summary>
        /// Sent to the animator as its integer value: None 0, Preview 1, NotActive 2.
        /// </summary>
        public enum RewardState
        {
            None,
            Preview,
            NotActive
        }
    }
}
