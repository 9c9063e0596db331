/*
 * Shows one slot of the battle consumable list. Init binds it to a ConsumableInfo; item id 0 marks
 * an empty stub that hides its image and label. Cooldowns live in static dictionaries keyed by a
 * group (Grenade, or Stasis for every other type), so all views in one group share a recharge end
 * time set by any change in that group. Taps, and drags shorter than the threshold, post
 * EVENT_CLICK with the info, or null for a stub, unless the group is recharging.
 * ConsumableListView handles that event.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide.Time;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Yarx;

namespace GamePlay.BattleHUD
{
    public class ConsumableItemView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
    {
        public const string EVENT_CLICK = "ConsumableItemView.EventClick";
        public const string ANIM_FLOAT_COOLDOWN = "Cooldown";
        public const string ANIM_INT_CONSUMABLE_STATE = "ConsumableState";

        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _value;
        /// <summary>
        /// Largest finger travel, summed through Utils.GetInch, that still counts as a tap when the
        /// drag ends.
        /// </summary>
        [SerializeField]
        private float _dragThreshold = 0.1f;

        /// <summary>
        /// Changes for any other type are ignored by this view.
        /// </summary>
        private readonly List<ConsumableType> _allowedTypes = new List<ConsumableType>
        {
            ConsumableType.Grenade,
            ConsumableType.Launcher,
            ConsumableType.Stasis
        };

        /// <summary>
        /// Static, so shared by every view: each group maps to the GameTime at which its recharge
        /// ends.
        /// </summary>
        private static readonly Dictionary<ConsumableType, float> _timers = new Dictionary<ConsumableType, float>();
        /// <summary>
        /// Full cooldown length per group, used to turn the remaining time into a fill.
        /// </summary>
        private static readonly Dictionary<ConsumableType, float> _cooldowns = new Dictionary<ConsumableType, float>();

        private Storage _storage;
        private CompositeDisposable _subscriptions;
        private Item _storageItem;
        private bool _isActive;
        private bool _initialized;
        private bool _isStub;
        private TutorialElement _tutorialElement;
        private Vector2 _fakeTouchPosition;
        /// <summary>
        /// Travel of the first touch summed over the current drag; it resets to 0 on any frame with
        /// no touches.
        /// </summary>
        private float _distance;
        private bool _touch;

        public ConsumableInfo ItemInfo { get; set; }

        private Animator _animator;
        public Animator Animator
        {
            // Resolved on first use and cached.
            get { return _animator != null ? _animator : (_animator = GetComponent<Animator>()); }
        }

        public int ConsumableState
        {
            get { return Animator.GetInteger(ANIM_INT_CONSUMABLE_STATE); }
            set { Animator.SetInteger(ANIM_INT_CONSUMABLE_STATE, value); } // 0 consumable available, 1 unavailable, 2 empty
        }

        public float Cooldown
        {
            get { return Animator.GetFloat(ANIM_FLOAT_COOLDOWN); }
            set { Animator.SetFloat(ANIM_FLOAT_COOLDOWN, value); }
        }

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged));
        }

        private void OnConsumableChanged(ConsumableData data)
        {
            // The handler reads ItemInfo and, through Group, the storage item, both set only by
            // Init, so Init has to run before changes reach a non-stub view.
            if (_isStub || !_allowedTypes.Contains(data.Type)) return;
            if (data.ItemId == ItemInfo.ItemId)
            {
                _value.text = data.Count.ToString();
                ItemInfo.IsActive = data.IsActive;
                ConsumableState = data.Count > 0 ? 0 : 1; // 0 consumable available, 1 unavailable
            }
            if (GetGroup(data.Type) == Group) // other item with same type was activated
            {
                // The end time is now plus the remaining time, e.g. now 100 and 5 s left gives
                // 105.
                _timers.SetValueAlways(Group, GameTime.Time + data.Time);
                _cooldowns.SetValueAlways(Group, data.Cooldown);
            }
        }

        private ConsumableType Group { get { return GetGroup(_storageItem.ConsumableType); } }

        private static ConsumableType GetGroup(ConsumableType type)
        {
            // Launcher and Stasis share the Stasis group and so share a cooldown; Grenade has its
            // own.
            return type != ConsumableType.Grenade ? ConsumableType.Stasis : ConsumableType.Grenade;
        }

        private void Update()
        {
            // Does nothing until Init has run.
            if (!_initialized) return;

            UpdateCooldown();

            if (_touch)
            {
                DetectTouch();
            }
        }

        public void DetectTouch() {
            if (Input.touches.Length > 0)
            {
                var touch = Input.touches[0];
                _distance += Utils.GetInch(touch.deltaPosition.magnitude);
            }
            else _distance = 0;
        }

        private void UpdateCooldown()
        {
            // A stub always shows a full fill.
            if (_isStub)
            {
                Cooldown = 1;
            }
            else
            {
                var recharge = _timers.GetValueAlways(Group, 0);
                var cooldown = _cooldowns.GetValueAlways(Group, 0);

                // The fill is the elapsed share of the cooldown, e.g. end 105, now 102 and
                // cooldown 10 give 1 - 3/10 = 0.7, clamped to 0..1.
                Cooldown = Mathf.Clamp01(1 - (recharge - GameTime.Time) / cooldown);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            ProcessTouch();
        }

        public void Init(ConsumableInfo info)
        {
            ItemInfo = info;
            // Item id 0 is the padding entry the list view adds, treated as a stub.
            _isStub = ItemInfo.ItemId == 0;
            // The storage and the tutorial element are fetched once and kept across repeated Init
            // calls.
            _storage = _storage ?? (_storage = Storage.GetStorage());
            _storageItem = _storage.Items.GetValueAlways(info.ItemId);
            _tutorialElement = _tutorialElement ?? (_tutorialElement = gameObject.GetComponentAlways<TutorialElement>());

            ConsumableState = info.ItemId == 0 ? 2 : 0; // 0 consumable available, 1 unavailable and 2 - empty. value update immediately at onConsumableChanged

            if (_isStub)
            {
                _image.gameObject.SetVisible(false);
                _value.gameObject.SetVisible(false);
                _initialized = true;
                return;
            }

            _image.gameObject.SetVisible(true);
            _value.gameObject.SetVisible(true);

            _image.sprite = StorageAtlasExt.LoadSprite(_storageItem);
            _value.text = ItemInfo.Count.ToString();
            UpdateCooldown();
            // The tutorial system tells the launcher slot apart from the other consumable slots by
            // this identifier.
            _tutorialElement.Identifier = _storageItem.IsLauncher() ? "MissileButton" : "ItemConsumableButton";
            _initialized = true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _touch = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // A tap needs the drag to have begun here and the travel to stay within the threshold;
            // _touch is cleared only after a tap is processed.
            if (!_touch || _distance > _dragThreshold)
                return;
            ProcessTouch();
            _touch = false;
        }

        private void ProcessTouch()
        {
            if (_isStub)
            {
                // A stub posts null, which ConsumableListView drops.
                CommandsStreams.Main.OnNext(EVENT_CLICK, (ConsumableInfo) null);
                return;
            }
            var recharge = _timers.GetValueAlways(Group, 0);
            // No click is posted while the group's recharge end time lies ahead.
            if (recharge > GameTime.Time)
                return;
            CommandsStreams.Main.OnNext(EVENT_CLICK, ItemInfo);
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Pointer clicks, OnClick and short drags all end up in ProcessTouch.
            ProcessTouch();
        }
    }
}
