/*
 * Drives one entry in the slot unit list. Init takes a slot and a FlatUnitInfo and fills the icon
 * and level from Storage and UserInfo. It then subscribes to the screen's selection event and to
 * the unit's Inserted flag. Both feed UpdateState, which writes the Animator's EquipState integer,
 * and Inserted changes also refresh the place label. Clicks are not handled here: they are
 * published on CommandsStreams.Main with Info as payload for the screen to act on. Subscriptions
 * are replaced on every Init and disposed in OnDestroy.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Polygon.Platz {
    public class PlatzSlotUnitItemView : MonoBehaviour
    {
        /// <summary>
        /// Values are cast to int and written to the animator parameter, so their order is part of
        /// the animator contract: NoEquip 0, Insert 1, Revoke 2.
        /// </summary>
        public enum StateE {
            NoEquip,
            Insert,
            Revoke
        }
        
        public const string EVENT_CLICK = "PlatzSlotUnitItemView.EventClick";
        public const string EVENT_SECOND_CLICK = "PlatzSlotUnitItemView.EventSecondClick";

        [SerializeField] private Image _image;
        [SerializeField] private Text _level;
        [SerializeField] private Text _slotLabel;

        private const string ANIMATOR_KEY_STATE = "EquipState";
        private const string ANIMATOR_KEY_SHOW_PLASE = "isShowPlace";

        private Storage _storage;
        private UserInfo _userInfo;
        private Animator _animator;
        
        public int UnitId;
        private CompositeDisposable _subscriptions;
        private bool _isSelected;
        private PlatzSlot _platzSlot;
        
        public StateE State { set { Animator.SetInteger(ANIMATOR_KEY_STATE, (int) value); } }
        public bool ShowPlace { set { Animator.SetBool(ANIMATOR_KEY_SHOW_PLASE, value); } }

        /// <summary>
        /// Cached lazily, and re-fetched with GetComponent whenever the cached reference tests
        /// false under Unity's object truthiness.
        /// </summary>
        public Animator Animator
        {
            get
            {
                if (_animator)
                {
                    return _animator;
                }
                return _animator = GetComponent<Animator>();
            }
        }

        public FlatUnitInfo Info { get; private set; }

        /// <summary>
        /// Reference comparison, so selecting any other copy, or publishing null, deselects this
        /// item.
        /// </summary>
        private void OnEventChangeSelected(FlatUnitInfo info) {
            _isSelected = Info == info;
            UpdateState();
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Init(PlatzSlot platzSlot, FlatUnitInfo info)
        {
            Info = info;
            _platzSlot = platzSlot;
            _storage = Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            
            // UnitId is the base unit id, not a per-copy id; several items can share it.
            UnitId = info.BaseUnit.Id;
            
            UpdateSubscriptions();

            var baseUnit = _storage.BaseUnits[UnitId];
            _image.sprite = AtlasManager.Load(baseUnit.Icons.Squad);

            // The displayed level is read from the user's owned-unit entry with the same UnitId.
            var unitInfo = _userInfo.BaseUnits.List.Find(item => item.UnitId == UnitId);
            _level.text = unitInfo.Level.ToString();
            State = StateE.NoEquip;
            _isSelected = false;
        }

        private void UpdateSubscriptions() {
            // Disposing the old set first keeps a repeated Init from leaving duplicate handlers on
            // the stream and on the Inserted flag.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<FlatUnitInfo>(PlatzSlotUnitScreen.EVENT_CHANGE_SELECTED, OnEventChangeSelected),
                Info.Inserted.Subscribe(OnInsertedChange)
            };
        }

        private void OnInsertedChange(bool value) {
            UpdateState();
            UpdatePlaceLabel();
        }

        /// <summary>
        /// Revoke only when this item is selected and sits in the screen's slot. If it is selected
        /// but not inserted, or inserted in another slot, the state is Insert.
        /// </summary>
        private void UpdateState() {
            State = _isSelected ? 
                (Info.Inserted.CurrentValue && Info.SlotIndex == _platzSlot.Index ? StateE.Revoke : StateE.Insert) :
                StateE.NoEquip;
        }

        private void UpdatePlaceLabel()
        {
            // The label text is only rewritten while inserted, so it keeps its last value after
            // removal.
            ShowPlace = Info.Inserted.CurrentValue;
            if (Info.Inserted.CurrentValue)
            {
                // Slots are grouped by four, 1-based: SlotIndex 0–3 gives 1, and SlotIndex 9 gives
                // floor(2.25)+1 = 3.
                _slotLabel.text = GeneratorUtils.GetPhrase(_storage, "LblGroupWithNumber").F(Mathf.RoundToInt(Mathf.Floor(Info.SlotIndex / 4f) + 1));
            }
        }

        public void OnClick()
        {
            // A first click asks the screen to select this copy.
            CommandsStreams.Main.OnNext(EVENT_CLICK, Info);
        }

        public void OnSecondClick()
        {
            // A second click asks the screen to insert this copy into, or remove it from, the
            // slot.
            CommandsStreams.Main.OnNext(EVENT_SECOND_CLICK, Info);
        }
    }
}
