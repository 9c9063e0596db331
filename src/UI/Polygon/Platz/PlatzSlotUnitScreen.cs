/*
 * Lets the player choose which unit copy occupies one base slot. InitWithContext reads the
 * PlatzSlot from the context and builds one FlatUnitInfo per copy the current base level allows.
 * It marks copies already placed in slots, sorts them and spawns item views. A first click on an
 * item broadcasts the selection. A second click sends a SetBaseSlotCommand through the server
 * command stream, and on success it rewrites Inserted flags and publishes EVENT_SLOT_UNIT_SET. The
 * screen also listens to that event to refresh its title and level. _locked ignores further second
 * clicks until the command answers.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Polygon.Platz {
    [UiScreen(Type = ScreenType.PlatzSlotUnit)]
    public class PlatzSlotUnitScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private RawImage _rawImage;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _level;

        [SerializeField]
        private Text _placeLabel;

        [SerializeField]
        private Text _typeLabel;

        private  Storage _storage;
        private UserInfo _userInfo;
        private ContainerManager _container;
        private CompositeDisposable _subscriptions;
        private FlatUnitInfo _selected;
        private PlatzSlot _slot;
        private BaseLevels _levelInfo;
        private List<FlatUnitInfo> _flatUnitInfos;
        private Animator _animator;
        private bool _locked;

        private void Awake() {
            // The screen subscribes to its own EVENT_SLOT_UNIT_SET, so both the publish in
            // InitWithContext and the one in the command success handler reach OnUnitChanged.
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<FlatUnitInfo>(PlatzSlotUnitItemView.EVENT_CLICK, OnEventClick),
                CommandsStreams.Main.Subscribe<FlatUnitInfo>(PlatzSlotUnitItemView.EVENT_SECOND_CLICK, OnEventSecondClick),
                CommandsStreams.Main.Subscribe<FlatUnitInfo>(EVENT_SLOT_UNIT_SET, OnUnitChanged)
            };
        }

        private void OnUnitChanged(FlatUnitInfo flatInfo) {
            // A null payload means the slot is now empty, and the title and level are hidden.
            _title.gameObject.SetActive(flatInfo != null);
            _level.gameObject.SetActive(flatInfo != null);
            if (flatInfo == null) return;
            var baseUnit = _storage.BaseUnits[flatInfo.BaseUnit.Id];
            var unitInfo = _userInfo.BaseUnits.List.Find(info => info.UnitId == flatInfo.BaseUnit.Id);
            _title.text = baseUnit.Title;
            _level.text = unitInfo.Level.ToString();
        }

        private void OnEventSecondClick(FlatUnitInfo info) {
            if (_locked) {
                return;
            }

            var inserted = info.Inserted.CurrentValue;
            var insertedToThisSlot = info.SlotIndex == _slot.Index;
            // isUnset is true when the clicked copy already occupies this slot, so the click
            // removes it; otherwise the copy is placed here, moved from its current slot if it has
            // one.
            var isUnset = insertedToThisSlot && inserted;
            
            // Counts filled slots across the whole base, so the user cannot remove the unit from
            // the only filled slot.
            var filledSlots = _userInfo.Base.Slots.Count(slot => null != slot && slot.UnitId > 0);
            if (filledSlots == 1 && isUnset) {
                Notification.Show(GeneratorUtils.GetPhrase(_storage, "LblLastSlotUnitWarning"), Notification.NotificationScreenType.Notification);
                return;
            }
            
            // Set only after the warning check, so the early return cannot leave the screen
            // locked.
            _locked = true;
            
            BaseScene.SoundManager.Action(isUnset ? BaseScene.SoundManager.ActionE.PlatzUnitRemove : BaseScene.SoundManager.ActionE.PlatzUnitSwitch);

            // Slot arguments are 1-based, with 0 meaning none: target slot, unit id, and the slot
            // the copy leaves. For example, moving a copy from index 2 into this slot at index 5
            // sends (6, id, 3), and removing it from index 5 sends (0, id, 6).
            var command = new SetBaseSlotCommand(isUnset ? 0 : _slot.Index + 1, info.BaseUnit.Id, inserted ? info.SlotIndex + 1 : 0 ) {
                OnSuccess = data => {
                    // Emitting false before the final value makes item-view subscribers re-run
                    // their state and label updates even when Inserted ends up true again after a
                    // move.
                    info.Inserted.OnNext(false);
                    
                    var value = !isUnset;
                    if (value) {
                        // On removal SlotIndex keeps the old index; Inserted false is what marks
                        // the copy as free.
                        info.SlotIndex = _slot.Index;
                    }
                    info.Inserted.OnNext(value);

                    CommandsStreams.Main.OnNext(EVENT_SLOT_UNIT_SET, info.Inserted.CurrentValue ? info : null);
                    // Clears any other copy still flagged in the same slot, so only one copy shows
                    // as occupying it; the reference check skips info itself.
                    foreach (var otherInfo in _flatUnitInfos) {
                        if (otherInfo.Inserted.CurrentValue && otherInfo.SlotIndex == info.SlotIndex && otherInfo != info) {
                            otherInfo.Inserted.OnNext(false);
                        }
                    }
                    _locked = false;
                },
                OnError = data => {
                    // On failure no flags are changed; only the lock is released so the user can
                    // retry.
                    Debug.LogError(data);
                    _locked = false;
                }
            };
            // The command travels as a stream message, and the reply comes back through OnSuccess
            // or OnError.
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        private void OnEventClick(FlatUnitInfo info) {
            BaseScene.SoundManager.Action(BaseScene.SoundManager.ActionE.BaseSlotUnitSelect);
            Selected = info;
        }

        public FlatUnitInfo Selected {
            // Write-only. The value is broadcast so that each item view compares it with its own
            // Info.
            set {
                _selected = value;
                CommandsStreams.Main.OnNext(EVENT_CHANGE_SELECTED, _selected);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void InitWithContext(object context) {
            _slot = Utils.GetFromContext<PlatzSlot>(context);
            // Services and animator are kept across repeated inits, while the slot, level data and
            // unit list are rebuilt every time.
            _userInfo = _userInfo ?? UserInfo.GetUserInfo();
            _storage = _storage ?? Storage.GetStorage();
            _animator = _animator ?? GetComponent<Animator>(); 
            
            _container = GetComponent<ContainerManager>();
            // Requires a BaseLevels entry for the current base level, because First throws when
            // none matches.
            _levelInfo = _storage.BaseLevels.Values.First(baseLevel => baseLevel.Level == _userInfo.BaseLevel.CurrentValue);
            _flatUnitInfos = GetFlatUnitInfos();

            _title.gameObject.SetActive(false);
            _level.gameObject.SetActive(false);
            
            UpdateView();
            
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.PlatzSlotUnit);

            // Copies that are not placed keep SlotIndex -1, so only a copy that occupies this slot
            // can match.
            var inserted = _flatUnitInfos.Find(info => info.SlotIndex == _slot.Index);
            if (inserted != null) {
                CommandsStreams.Main.OnNext(EVENT_SLOT_UNIT_SET, inserted);
            }

            if (_flatUnitInfos.Count > 0)
            {
                // Sorting puts this slot's occupant first, so it is the initial selection when
                // present.
                Selected = _flatUnitInfos.First();
            }

            _animator.SetBool("isEmpty", _flatUnitInfos.Count == 0);
            
            BaseScene.SoundManager.Action(BaseScene.SoundManager.ActionE.GeizerClickEvent);
        }

        private void UpdateView()
        {
            _container.Clear();
            // Same group-of-four numbering as the item labels: slot index 5 shows group 2.
            _placeLabel.text = GeneratorUtils.GetPhrase(_storage, "LblGroupWithNumber").F(Mathf.RoundToInt(Mathf.Floor(_slot.Index / 4f) + 1));
            _typeLabel.text = _slot.BaseUnitType.Title;
            
            _container.FillWithItems(_flatUnitInfos, (info, go) =>
            {
                var itemView = go.GetComponent<PlatzSlotUnitItemView>();
                itemView.Init(_slot, info);
            });
        }

        /// <summary>
        /// Builds one entry per allowed copy of each owned unit of the slot's type, marks copies
        /// already placed, and sorts the result.
        /// </summary>
        private List<FlatUnitInfo> GetFlatUnitInfos()
        {
            var filteredUnitInfoList = _userInfo.BaseUnits.List.FindAll(item => item.BaseUnit.Type == _slot.BaseUnitType);
            var flatInfoList = new List<FlatUnitInfo>();
            foreach (var unitInfo in filteredUnitInfoList)
            {
                // Units at level 0 are skipped and get no entries.
                if (unitInfo.Level.CurrentValue == 0)
                {
                    continue;
                }
                var levelDetail = _levelInfo.Squads.Find(item => item.Id.Id == unitInfo.UnitId);
                // The level's squad entry gives how many copies exist, and each copy gets the same
                // Size.
                for (var i = 0; i < levelDetail.Count; i++)
                {
                    flatInfoList.Add(new FlatUnitInfo(unitInfo.BaseUnit, unitInfo.Level.CurrentValue, levelDetail.Size));
                }
            }

            if (flatInfoList.Count <= 0)
            {
                return flatInfoList;
            }

            for (var i = 0; i < _userInfo.Base.Slots.Length; i++)
            {
                var slot = _userInfo.Base.Slots[i];
                if (null == slot || slot.UnitId <= 0) {
                    continue;
                }
                // Each filled slot claims the first unclaimed copy of its unit, so two slots
                // holding the same unit mark two different copies. Slots whose unit is of another
                // type find nothing here.
                var find = flatInfoList.Find(info => info.BaseUnit.Id == slot.UnitId && !info.Inserted.CurrentValue);
                if (null != find) {
                    find.Inserted.OnNext(true);
                    find.SlotIndex = i;
                }
            }

            // Sort key: this slot's occupant is -1. Copies placed elsewhere get group*100 + Order;
            // for example Order 3 in slot index 5 gives 2*100+3 = 203. Copies that are not placed
            // use Order alone.
            flatInfoList = flatInfoList.OrderBy(info => {
                if (info.Inserted.CurrentValue && info.SlotIndex == _slot.Index) {
                    return -1;
                }
                return info.Inserted.CurrentValue ? Mathf.RoundToInt(Mathf.Floor(info.SlotIndex / 4f) + 1) * 100 + info.BaseUnit.Order : info.BaseUnit.Order;
            }).ToList();
            
            return flatInfoList;
        }

        public const string EVENT_CHANGE_SELECTED = "PlatzSlotUnitScreen.EventChangeSelected";
        public const string EVENT_SLOT_UNIT_SET = "PlatzSlotUnitScreen.EventSlotUnitSet";
    }

    /// <summary>
    /// One placeable copy of a unit. SlotIndex is 0-based and stays -1 until the copy is first
    /// placed.
    /// </summary>
    public class FlatUnitInfo {
        public int SlotIndex = -1;
        /// <summary>
        /// Observable placement flag, shared by the screen and the item view built for this copy.
        /// </summary>
        public readonly UnityBehavior<bool> Inserted = new UnityBehavior<bool>(false);

        public FlatUnitInfo(BaseUnits baseUnit, int level, int size) {
            BaseUnit = baseUnit;
            Level = level;
            Size = size;
        }

        public BaseUnits BaseUnit { get; private set; }
        public int Level { get; private set; }
        public int Size { get; private set; }
    }
    
}
