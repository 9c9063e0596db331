/*
 * Drives one consumable toggle on the fight preparation screen. In Awake it subscribes to shared
 * command-stream events for deactivation, purchases and PvP locking. Init then hands it an item
 * record and the coop and PvP state streams. Each of these inputs recomputes a State and writes it
 * into the Animator integer "isEmpty". Clicking flips a local activation flag and broadcasts
 * activate (with the consumable type) or deactivate. The count subscription lives only while the
 * object is enabled, while the state subscriptions last until OnDestroy.
 */
using System;

using Assets.Scripts.Common;

using JetBrains.Annotations;

using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

using UI.Screens.FightPrepare.Coop;
using UI.Screens.FightPrepare.Pvp;

using UnityEngine;
using UnityEngine.UI;

using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare {
    [RequireComponent(typeof(Button))]
    public class FightPrepareConsumableButton : MonoBehaviour {
        /// <summary>
        /// Carries a bool; true makes OnClick ignore clicks and, once a PvP state stream has been
        /// stored, makes GetState return Inactive.
        /// </summary>
        public const string EVENT_LOCK_BUTTON = "FightPrepareConsumableButton.EventLockButton";
        [SerializeField]
        private ConsumableType _type;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _countLabel;
        [SerializeField]
        private GameObject _infinityIcon;

        /// <summary>
        /// Cleared by any deactivate broadcast, including ones sent by other buttons or by this
        /// one, so at most the last clicked button believes it is active.
        /// </summary>
        private bool _activated;
        private CompositeDisposable _subscriptions;
        private ItemInfo _itemInfo;
        private Animator _animator;
        /// <summary>
        /// Kept apart from _subscriptions so OnDisable can drop the count feed without losing the
        /// command-stream handlers set up in Awake.
        /// </summary>
        private CompositeDisposable _countSubscribtion;
        private IDisposable _coopStateSubscription;
        private IDisposable _pvpStateSubscription;
        /// <summary>
        /// Set only inside SubscribeStateUpdate when a non-null coop stream arrives; _pvpState is
        /// only null-tested in GetState.
        /// </summary>
        private UnityBehavior<CoopController.CoopState> _coopState;
        private UnityBehavior<PvpController.PvpState> _pvpState;
        private bool _lockButtonsForPvp;

        public ConsumableType Type { get { return _type; } }
        /// <summary>
        /// True when no item is assigned or its current count is 0.
        /// </summary>
        public bool Empty { get { return _itemInfo == null || _itemInfo.Count.CurrentValue == 0; } }

        private void Awake() {
            _subscriptions = new CompositeDisposable();
            // Subscribed in Awake rather than OnEnable, so these events still reach a disabled
            // button; they are released only in OnDestroy.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("FightPrepareScreen.eventConsumableDeactivate", OnConsumableDeactivate));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Item>("storePanel.boughtItem", OnBoughtItem));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_LOCK_BUTTON, OnEventLockButton));
        }

        private void OnEventLockButton(bool value) {
            _lockButtonsForPvp = value;
            UpdateState();
        }

        /// <summary>
        /// Init skips the count subscription while the object is inactive, so enabling re-creates
        /// it here. The PvP lock is cleared on every enable.
        /// </summary>
        private void OnEnable() {
            UpdateState();
            if (_itemInfo != null) {
                Subscribe();
            }

            _lockButtonsForPvp = false;
        }

        private void Subscribe() {
            if (_itemInfo == null) {
                return;
            }

            // The old subscription is disposed first so OnItemCount is never registered twice.
            Utils.DisposeAndSetNull(ref _countSubscribtion);
            _countSubscribtion = new CompositeDisposable { _itemInfo.Count.Subscribe(OnItemCount) };
        }

        private void OnConsumableDeactivate() {
            _activated = false;
        }

        /// <summary>
        /// Reacts only to purchases of the item this button shows. If the user's item list has no
        /// matching record, or has the same record instance, only the state is refreshed. A new
        /// record instance is rebound through Init, reusing the stored state streams.
        /// </summary>
        private void OnBoughtItem(Item item) {
            if (_itemInfo == null || _itemInfo.Item != item) {
                return;
            }

            var itemInfo = UserInfo.GetUserInfo().Items.Find(element => element.Item == item);
            if (itemInfo == null || itemInfo == _itemInfo) {
                UpdateState();
                return;
            }

            Init(itemInfo, _coopState, _pvpState);
        }

        private void OnDisable() {
            Utils.DisposeAndSetNull(ref _countSubscribtion);
        }

        private void OnDestroy() {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _coopStateSubscription);
            Utils.DisposeAndSetNull(ref _pvpStateSubscription);
        }

        /// <summary>
        /// State streams are bound first, then the item. A null itemInfo still refreshes the
        /// animator but leaves title, sprite and count untouched. The count label is filled at once
        /// from CurrentValue. The live subscription is made here only when active; otherwise
        /// OnEnable makes it later.
        /// </summary>
        public void Init(ItemInfo itemInfo, UnityBehavior<CoopController.CoopState> coopState, UnityBehavior<PvpController.PvpState> pvpState) {
            SubscribeStateUpdate(coopState, pvpState);
            _pvpState = pvpState;
            _itemInfo = itemInfo;
            UpdateState();
            if (itemInfo == null) {
                return;
            }

            _title.text = _itemInfo.Item.Title;
            _image.sprite = _itemInfo.Item.LoadSprite();
            OnItemCount(itemInfo.Count.CurrentValue);
            if (!gameObject.activeInHierarchy) {
                return;
            }

            Utils.DisposeAndSetNull(ref _countSubscribtion);
            _countSubscribtion = new CompositeDisposable { itemInfo.Count.Subscribe(OnItemCount) };
            _lockButtonsForPvp = false;
        }

        /// <summary>
        /// A null coop stream only logs an error and keeps any previous _coopState and both earlier
        /// subscriptions.
        /// </summary>
        private void SubscribeStateUpdate(UnityBehavior<CoopController.CoopState> coopState, UnityBehavior<PvpController.PvpState> pvpState) {
            if (coopState == null) {
                Debug.LogError("possible bug with inactive buttons");
                return;
            }

            _coopState = coopState;
            Utils.DisposeAndSetNull(ref _coopStateSubscription);
            Utils.DisposeAndSetNull(ref _pvpStateSubscription);
            _coopStateSubscription = coopState.Subscribe(OnCoopStateChanged);
            _pvpStateSubscription = pvpState.Subscribe(OnPvpStateChanged);
        }

        private void OnPvpStateChanged(PvpController.PvpState state) {
            UpdateState();
        }

        /// <summary>
        /// Entering AllyPrepare clears this button's flag and broadcasts deactivate, so every other
        /// button also drops its activation.
        /// </summary>
        private void OnCoopStateChanged(CoopController.CoopState coopState) {
            var isAlly = coopState == CoopController.CoopState.AllyPrepare;
            if (isAlly) {
                _activated = false;
                CommandsStreams.Main.OnNext("FightPrepareScreen.eventConsumableDeactivate");
            }

            UpdateState();
        }

        /// <summary>
        /// The infinity icon and label visibility are toggled only when an icon is assigned. The
        /// number is always written, even for infinite items.
        /// </summary>
        public void OnItemCount(int value) {
            var isInfinity = _itemInfo != null && _itemInfo.Item.Infinite;
            if(_infinityIcon != null) {
                _infinityIcon.SetActive(isInfinity);
                _countLabel.enabled = !isInfinity;
            }

            _countLabel.text = value.ToString();
        }

        /// <summary>
        /// The Animator is fetched lazily because UpdateState can be reached from OnEnable, Init,
        /// or any event handler, possibly before another lookup.
        /// </summary>
        public void UpdateState() {
            if (_animator == null) {
                _animator = GetComponent<Animator>();
            }

            _animator.SetInteger("isEmpty", (int)GetState());
        }

        /// <summary>
        /// Example: a first click sets _activated and sends activate with _type; a second click
        /// clears it and sends deactivate.
        /// </summary>
        [UsedImplicitly]
        public void OnClick() {
            if (_lockButtonsForPvp) {
                return;
            }

            _activated = !_activated;
            if(_activated) {
                CommandsStreams.Main.OnNext("FightPrepareScreen.eventConsumableActivate", _type);
            } else {
                CommandsStreams.Main.OnNext("FightPrepareScreen.eventConsumableDeactivate");
            }

            UpdateState();
        }

        /// <summary>
        /// Order matters: the PvP lock wins first. With no coop stream, or with a coop state of
        /// Waiting or AllyPrepare, the result is Empty (1) or Equip (0) depending on the count; any
        /// other coop state gives Inactive (3). Available is never returned here.
        /// </summary>
        private State GetState() {
            if (_pvpState != null && _lockButtonsForPvp) {
                return State.Inactive;
            }

            if (_coopState == null || _coopState.CurrentValue == CoopController.CoopState.Waiting ||
                _coopState.CurrentValue == CoopController.CoopState.AllyPrepare) {
                return Empty ? State.Empty : State.Equip;
            }

            return State.Inactive;
        }

        /// <summary>
        /// The integer values reach the animator as Equip 0, Empty 1, Available 2, Inactive 3.
        /// </summary>
        public enum State {
            Equip = 0,
            Empty,
            Available,
            Inactive,
        }
    }
}
