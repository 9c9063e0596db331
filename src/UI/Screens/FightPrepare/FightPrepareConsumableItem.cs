/*
 * Represents one owned consumable or medkit as an entry in a scrolling list. Init binds it to an
 * item record, the scroll viewport and the owning screen. It then follows the item's total count
 * and the screen's selected medkit and selected consumables. Selection, lock, checkbox kind and
 * count state are all stored as Animator parameters, so the animator is the source of truth for
 * them. Each LateUpdate fades the entry through its CanvasGroup as it crosses the viewport's upper
 * or lower edge. Clicks never change selection directly; they broadcast the item and its count.
 */
using Assets.Scripts.Common;

using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

using UnityEngine;
using UnityEngine.UI;

using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare {
    public class FightPrepareConsumableItem : MonoBehaviour {
        /// <summary>
        /// CheckboxStateE maps by declaration order: Locked 0, IsConsumable 1, IsMedkit 2.
        /// </summary>
        public const string ANIM_INT_CHECKBOX_STATE = "CheckboxState";

        public enum CheckboxStateE {
            Locked,
            IsConsumable,
            IsMedkit
        }

        public const string EVENT_CONSUMABLE_CLICK = "FightPrepareConsumableItem.EventConsumableClick";
        public const string EVENT_CONSUMABLE_TRIGGER_CLICK = "FightPrepareConsumableItem.EventConsumableTriggerClick";

        private const string ANIM_BOOL_IS_OFF = "isOff";
        private const string ANIM_BOOL_IS_LOCKED = "isLocked";

        /// <summary>
        /// Reads Info, so it is only valid after Init.
        /// </summary>
        public int Order { get { return Info.Item.Order; } }

        [SerializeField]
        private Text _title;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _countLabel;
        [SerializeField]
        private AnimationCurve _alphaCurve;

        private CompositeDisposable _subscription;
        private bool _isInfinityCount;
        private ImageOutline _imageOutline;
        private RectTransform _scroll;
        private CanvasGroup _canvasGroup;
        private Animator _animator;
        private FightPrepareScreen _screen;

        public ItemInfo Info { get; private set; }

        public Animator Animator { get { return _animator != null ? _animator : (_animator = GetComponent<Animator>()); } }
        /// <summary>
        /// Stored inverted in the "isOff" bool, so selected means isOff is false.
        /// </summary>
        public bool IsSelected {
            get { return !Animator.GetBool(ANIM_BOOL_IS_OFF); }
            set { Animator.SetBool(ANIM_BOOL_IS_OFF, !value); }
        }

        public bool IsLocked {
            get { return Animator.GetBool(ANIM_BOOL_IS_LOCKED); }
            set { Animator.SetBool(ANIM_BOOL_IS_LOCKED, value); }
        }

        public CheckboxStateE CheckboxState {
            get { return (CheckboxStateE)Animator.GetInteger(ANIM_INT_CHECKBOX_STATE); }
            set { Animator.SetInteger(ANIM_INT_CHECKBOX_STATE, (int)value); }
        }

        /// <summary>
        /// Unity runs Awake on first activation. An entry initialised while inactive therefore gets
        /// its subscriptions here, with Info and _screen already set. Otherwise this call does
        /// nothing.
        /// </summary>
        private void Awake() {
            Subscribe();
        }

        private void OnDestroy() {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        public void Init(ItemInfo itemInfo, RectTransform scroll, FightPrepareScreen screen) {
            Info = itemInfo;
            _scroll = scroll;
            // LateUpdate uses _scroll, _canvasGroup and _imageOutline, which are all assigned in
            // Init, so it depends on Init having run.
            _canvasGroup = GetComponent<CanvasGroup>();
            _screen = screen;

            CheckboxState = Info.Item.IsMedicItem() ? CheckboxStateE.IsMedkit : CheckboxStateE.IsConsumable;
            IsSelected = Info.Item.IsSelectedForFight();

            _isInfinityCount = itemInfo.Item.Infinite;
            if(_title != null) {
                _title.text = itemInfo.Item.Title;
            }

            // _image is required, while _title may be left unassigned.
            _image.sprite = itemInfo.Item.LoadSprite();
            _imageOutline = _image.GetComponent<ImageOutline>();

            if(gameObject.activeInHierarchy) {
                Subscribe();
            }
        }

        private void Subscribe() {
            if (Info != null && _screen != null) {
                // Replaces any earlier set, so calling Init again does not double the callbacks.
                Utils.DisposeAndSetNull(ref _subscription);
                _subscription = new CompositeDisposable {
                    Info.TotalCount.Subscribe(OnItemCount),
                    _screen.SelectedMedkit.Subscribe(OnChangeSelectedMedkit),
                    _screen.SelectedConsumables.Subscribe(OnChangeSelectedConsumables),
                };
            }
        }

        /// <summary>
        /// Applies only to non-medkit entries. Example: with 3 consumables selected and this one
        /// not among them, IsLocked becomes true; with 2 selected it is false.
        /// </summary>
        private void OnChangeSelectedConsumables(ReactiveListCommand command, Item[] items) {
            if(Info.Item.IsMedicItem()) {
                return;
            }

            IsSelected = _screen.SelectedConsumables.Contains(Info.Item);
            IsLocked = !IsSelected && _screen.SelectedConsumables.Count == 3;
        }

        /// <summary>
        /// Medkits behave as a single choice: only the entry matching the screen's current medkit
        /// shows as selected.
        /// </summary>
        private void OnChangeSelectedMedkit(Item item) {
            if(!Info.Item.IsMedicItem()) {
                return;
            }

            IsSelected = _screen.SelectedMedkit.CurrentValue == Info.Item;
        }

        /// <summary>
        /// ConsumableState is 0 for a zero count, even for infinite items. It is 2 for a non-zero
        /// infinite item and 1 otherwise. The label shows TotalCount.
        /// </summary>
        private void OnItemCount(int value) {
            _countLabel.text = value.ToString();

            var state = value == 0 ? 0 : _isInfinityCount ? 2 : 1;
            Animator.SetInteger("ConsumableState", state);
        }

        /// <summary>
        /// Works in the scroll's local space. Example: with scroll height 400 and item height 100,
        /// min is 200 and max is -100. At y 250 the ratio (250-200)/100 is 0.5, giving curve(0.5).
        /// At y 320 it clamps to curve(0). At y -150 the ratio (150-100)/100 gives curve(0.5).
        /// Anywhere in between, alpha is 1. The outline shows only above alpha 0.9.
        /// </summary>
        private void LateUpdate() {
            var localPos = _scroll.InverseTransformPoint(transform.position);
            var height = ((RectTransform)transform).rect.height;
            var scrollHeight = _scroll.rect.height;
            var alpha = 0F;
            var min = scrollHeight*0.5F;
            var max = -scrollHeight*0.5F + height;
            if(localPos.y > min) {
                alpha = _alphaCurve.Evaluate(1f - Mathf.Clamp01((localPos.y - min) / height));
            } else if (localPos.y < max) {
                alpha = _alphaCurve.Evaluate(1f - Mathf.Clamp01((-localPos.y + max) / height));
            } else {
                alpha = 1f;
            }

            _imageOutline.enabled = alpha > 0.9f;
            _canvasGroup.alpha = alpha;
        }

        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void OnClick() {
            // Sends Count.CurrentValue, which is not the TotalCount shown on the label.
            var item = Info.Item;
            var count = Info.Count.CurrentValue;
            var context = Utils.WrapToContext(item, count);
            CommandsStreams.Main.OnNext(EVENT_CONSUMABLE_CLICK, item, context);
        }

        /// <summary>
        /// Sends the same item and context payload as OnClick, under a different event name.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void OnTriggerClick() {
            var item = Info.Item;
            var count = Info.Count.CurrentValue;
            var context = Utils.WrapToContext(item, count);
            CommandsStreams.Main.OnNext(EVENT_CONSUMABLE_TRIGGER_CLICK, item, context);
        }
    }
}
