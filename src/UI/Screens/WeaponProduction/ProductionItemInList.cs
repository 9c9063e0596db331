/*
 * Drives one tile in a production list by binding a ProductionItem's observable streams
 * (production state, selection, produced count, tech need) to the tile's Animator and widgets, and
 * routing clicks through two nested state machines. The selection machine (Default or Selected)
 * decides whether a click asks to select the item or runs its action. The production machine holds
 * one serialized state object per production phase, and that phase decides what select and execute
 * actually do, such as sending a production or take command over CommandsStreams.Main. Init or
 * InitAsDummy must run while the object is active, because InitStateControllers skips all wiring
 * otherwise. Update forwards each frame to the current production state so the in-production fill
 * can advance.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.WeaponProduction
{
    public class ProductionItemInList : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private Image _gradeImage;
        [SerializeField] private Text _gradeText;
        [SerializeField] private ItemBadge _badge;
        [SerializeField] private Text _producedCount;
        [SerializeField] private ProductionItemStateController _stateController;
        
        /// <summary>
        /// Rebuilt by every InitStateControllers call that passes the active check; OnClick uses it
        /// unguarded, so a click relies on an earlier Init having run while active.
        /// </summary>
        private ProductionItemSelectionStateController _selectionStateController;
        private UserInfo _userInfo;
        private Animator _animator;
        private ServerData.Item _item;
        private TutorialButton _tutorButton;
        /// <summary>
        /// Holds the bound item's stream subscriptions; null means no live binding, which is also
        /// the condition that lets Init rebind the same item again.
        /// </summary>
        private System.IDisposable _itemSubscriptions;
        public const string EVENT_SET_FAVORITE = "ProductionItemInList.EventSetFavorite";
        /// <summary>
        /// Animator parameter names; SetEnum writes values of the nested States and ItemTypes enums
        /// into them.
        /// </summary>
        private const string ANIMATOR_PARAMETER_STATE = "State";
        private const string ANIMATOR_PARAMETER_ITEM_TYPE = "SlotType";

        private void Awake()
        {
            // Cached before any Init so InitStateControllers can hand the same Animator to every
            // production state.
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (_stateController != null)
            {
                // Only the in-production state does per-frame work (its countdown fill); the other
                // states inherit the empty Update.
                _stateController.Update();
            }
        }

        /// <summary>
        /// Subscriptions end when the object is disabled. On re-enable they are only restored by
        /// another Init or InitAsDummy, and Init rebinds the same item once its subscriptions are gone.
        /// </summary>
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _itemSubscriptions);
        }
        
        [UsedImplicitly]
        public void OnClick()
        {
            // Wired from the UI. Whether a click selects or executes depends on the current
            // selection state, which is set only by OnItemSelected.
            _selectionStateController.OnClick();
        }
        
        public void InitAsDummy()
        {
            // A null item gives the states a null _item and creates no subscriptions; the dummy
            // state only touches the animator, so it needs no item.
            InitStateControllers(null, _animator);
            _stateController.SetState(_stateController.Dummy);
            // Clearing _item ensures a later Init for any item is not short-circuited by the
            // same-item check.
            _item = null;

            if (_itemSubscriptions != null)
            {
                Utils.DisposeAndSetNull(ref _itemSubscriptions);
            }
        }

        public void Init(ProductionItem productionItem, bool favorite)
        {
            // Rebinding to the same item instance is skipped while its subscriptions are alive. This
            // means a changed favorite flag or production item wrapper for the same item is not
            // reapplied.
            if (ReferenceEquals(_item, productionItem.Item) && _itemSubscriptions != null)
            {
                return;
            }

            // _item and _tutorButton are assigned before InitStateControllers because the
            // subscription callbacks read both.
            _userInfo = UserInfo.GetUserInfo();
            _item = productionItem.Item;
            _tutorButton = GetComponent<TutorialButton>();
            
            InitStateControllers(productionItem, _animator);
            _image.sprite = _item.LoadSprite();

            var weaponType = _item.TypeAsWeapon();
            var armorType = _item.TypeAsArmor();

            // The grade comes from the weapon class, otherwise the armor class; for other items it
            // stays null and the grade image and text keep whatever they showed before.
            var grade = weaponType != null 
                ? weaponType.Class 
                : armorType != null 
                    ? armorType.Class
                    : null;
            
            if (grade != null)
            {
                _gradeImage.sprite = grade.LoadIconSprite();
                // The level is always shown as 1 of the class maximum, e.g. LevelMax 5 gives
                // "1/5".
                _gradeText.text = $"1/{grade.LevelMax}";
            }
        }

        /// <summary>
        /// Always drops the previous subscriptions first. When inactive it returns before touching
        /// the states, so no subscriptions exist and the old selection controller stays in place.
        /// </summary>
        private void InitStateControllers(ProductionItem item, Animator animator)
        {
            if (_itemSubscriptions != null)
            {
                Utils.DisposeAndSetNull(ref _itemSubscriptions);
            }

            if (!isActiveAndEnabled)
            {
                return;
            }
            
            _stateController.Init(item != null ? item.Item : null, animator);
            // A fresh selection controller has no current state, so clicks do nothing until
            // OnItemSelected assigns Default or Selected.
            _selectionStateController = new ProductionItemSelectionStateController(_stateController);
            
            if (item == null)
            {
                return;
            }
            
            // Grouping all four subscriptions lets OnDisable and re-init detach every callback
            // with a single dispose.
            _itemSubscriptions = new CompositeDisposable
            {
                item.ProductionState.Subscribe(OnProductionStateChanged),
                item.IsSelected.Subscribe(OnItemSelected),
                item.ProducedCount.Subscribe(OnProducedCountChanged),
                item.IsNeedTech.Subscribe(OnNeedTechnologyChanged),
            };
        }

        private void OnNeedTechnologyChanged(bool isNeedTech)
        {
            _animator.SetBool("isNeedtech", isNeedTech);
        }

        private void OnProducedCountChanged(int count)
        {
            // Armor counts as equipment here too. Example: a consumable with count 3 gives
            // ConsumableOld and "+3"; with count 0 it gives ConsumableNew and the label keeps its
            // previous text.
            var isWeaponType = _item.IsArmor() || _item.IsWeapon();
            var itemType = isWeaponType 
                ? ItemTypes.Equipment 
                : count > 0 ? ItemTypes.ConsumableOld : ItemTypes.ConsumableNew;
            
            _animator.SetEnum(ANIMATOR_PARAMETER_ITEM_TYPE, itemType);
            
            if (!isWeaponType && count > 0)
            {
                // The text is written only for positive counts and is never cleared here.
                _producedCount.text = "+" + count;
            }
        }

        private void OnItemSelected(bool isSelected)
        {
            // SetState ignores a repeat of the current state, so the animator's isSelected flag is
            // written only on an actual change.
            _selectionStateController.SetState(isSelected 
                ? _selectionStateController.Selected 
                : _selectionStateController.Default);
            
            // The badge is re-evaluated on every selection change, including the first value
            // received after subscribing.
            UpdateBadgeState();

            if (_tutorButton == null)
            {
                return;
            }

            // The tutorial identifier follows the selection, e.g. item id 42 gives
            // "ProductionItemInList_42", or "ProductionItemInList_42_selected" when selected; the
            // refresh event is then sent so the story controller can pick up the new identifier.
            _tutorButton.Identifier = "ProductionItemInList_" + _item.Id;
            if (isSelected)
            {
                _tutorButton.Identifier += "_selected";
            }
            
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
        }

        private void OnProductionStateChanged(ProductionItem.ProductionStates state)
        {
            // Maps each server production state onto a serialized state object; Default maps to
            // the Dummy visual, and states not listed leave the current state unchanged.
            switch (state)
            {
                case ProductionItem.ProductionStates.Default:
                   _stateController.SetState(_stateController.Dummy);
                    break;
                case ProductionItem.ProductionStates.Announced:
                    _stateController.SetState(_stateController.Announced);
                    break;
                case ProductionItem.ProductionStates.Produced:
                    _stateController.SetState(_stateController.Produced);
                    break;
                case ProductionItem.ProductionStates.Ready:
                    _stateController.SetState(_stateController.ProductionReady);
                    break;
                case ProductionItem.ProductionStates.Unavailable:
                    _stateController.SetState(_stateController.Unavailable);
                    break;
                case ProductionItem.ProductionStates.InProduction:
                    _stateController.SetState(_stateController.InProduction);
                    if (_tutorButton != null)
                    {
                        // Entering production resets the identifier without the "_selected"
                        // suffix, even if the tile is selected.
                        _tutorButton.Identifier = "ProductionItemInList_" + _item.Id;
                        CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
                    }
                    break;
            }
        }

        /// <summary>
        /// Requires a prior Init because it reads _userInfo and _item. When a technology is
        /// missing, the badge is neither shown nor hidden and ShowBadge is false; otherwise an
        /// unvisited item shows the "new" badge.
        /// </summary>
        public void UpdateBadgeState()
        {
            var showBadge = false;
            var failedCondition = _userInfo.GetFailedCondition(_item.ProduceRestrictions);
            var isNeedTech = failedCondition != null && failedCondition.ConditionType == ConditionType.Technology;
         
            if (!isNeedTech)
            {
                if (!_item.IsVisited())
                {
                    _badge.ShowNew();
                    showBadge = true;
                }
                else
                {
                    _badge.Hide();
                }
            }
            
            _animator.SetBool("ShowBadge", showBadge);
        }

        /// <summary>
        /// Produced and ProductionReady alias Default, so the animator sees only four values: Dummy
        /// 0, Default 1, InProduction 2, Unavailable 3.
        /// </summary>
        private enum States
        {
            Dummy,
            Default,
            Produced = Default,
            ProductionReady = Default,
            InProduction,
            Unavailable,
        }

        /// <summary>
        /// Values written to SlotType: Equipment 0, ConsumableNew 1, ConsumableOld 2.
        /// </summary>
        private enum ItemTypes
        {
            Equipment,
            ConsumableNew,
            ConsumableOld,
        }

        /// <summary>
        /// Both selection states wrap the same production state controller, so a click's effect
        /// depends on both the selection and the production phase.
        /// </summary>
        private sealed class ProductionItemSelectionStateController
        {
            private ProductionItemSelectionState _currentState;

            public ProductionItemSelectionStateController(ProductionItemStateController stateController)
            {
                Default = new ProductionItemDefaultSelectionState(stateController);
                Selected = new ProductionItemSelectedSelectionState(stateController);
            }
            
            public ProductionItemSelectionState Default { get; private set; }
            public ProductionItemSelectionState Selected { get; private set; }

            public void SetState(ProductionItemSelectionState stateToSet)
            {
                // Compared by reference, so re-entering the current state does not repeat
                // OnStateEnter.
                if (_currentState == stateToSet)
                {
                    return;
                }

                _currentState = stateToSet;
                _currentState.OnStateEnter();
            }

            public void OnClick()
            {
                if (_currentState != null)
                {
                    _currentState.OnClick();
                }
            }
        }

        private abstract class ProductionItemSelectionState
        {
            protected readonly ProductionItemStateController _productionItemStateController;

            public abstract void OnClick();
            public abstract void OnStateEnter();

            protected ProductionItemSelectionState(ProductionItemStateController productionItemStateController)
            {
                _productionItemStateController = productionItemStateController;
            }
        }

        private sealed class ProductionItemDefaultSelectionState : ProductionItemSelectionState
        {
            public ProductionItemDefaultSelectionState(ProductionItemStateController productionItemStateController)
                : base(productionItemStateController)
            { 
            }

            /// <summary>
            /// A click on an unselected tile asks the current production state to select;
            /// selectable states send the select command, and the dummy state does nothing.
            /// </summary>
            public override void OnClick()
            {
                _productionItemStateController.Select();
            }

            public override void OnStateEnter()
            {
                _productionItemStateController.OnSelect(false);
            }
        }

        private sealed class ProductionItemSelectedSelectionState : ProductionItemSelectionState
        {
            public ProductionItemSelectedSelectionState(ProductionItemStateController productionItemStateController) 
                : base(productionItemStateController)
            {
            }

            /// <summary>
            /// A click on a selected tile runs the current phase's Execute: ready starts
            /// production, produced takes the item, and the remaining phases do nothing.
            /// </summary>
            public override void OnClick()
            {
                _productionItemStateController.Execute();
            }

            public override void OnStateEnter()
            {
                _productionItemStateController.OnSelect(true);
            }
        }

        /// <summary>
        /// Serialized so that each state instance, and fields such as the in-production fill Image,
        /// are configured on the tile. The same instances are reused across rebinds, and Init
        /// overwrites their item and animator each time.
        /// </summary>
        [System.Serializable]
        private sealed class ProductionItemStateController : System.IDisposable
        {
            [SerializeField] private ProductionItemDummyState _dummy;
            [SerializeField] private ProductionItemUnavailableState _unavailable;
            [SerializeField] private ProductionItemAnnouncedState _announced;
            [SerializeField] private ProductionItemProductionReadyState _productionReady;
            [SerializeField] private ProductionItemInProductionState _inProduction;
            [SerializeField] private ProductionItemProducedState _produced;

            private ProductionItemState _currentState;

            public ProductionItemState Dummy { get { return _dummy; } }
            public ProductionItemState Unavailable { get { return _unavailable; } }
            public ProductionItemState Announced { get { return _announced; } }
            public ProductionItemState ProductionReady { get { return _productionReady; } }
            public ProductionItemState InProduction { get { return _inProduction; } }
            public ProductionItemState Produced { get { return _produced; } }

            public void Init(ServerData.Item item, Animator animator)
            {
                _dummy.Init(item, animator);
                _unavailable.Init(item, animator);
                _announced.Init(item, animator);
                _productionReady.Init(item, animator);
                _inProduction.Init(item, animator);
                _produced.Init(item, animator);
            }

            /// <summary>
            /// Exits the old state before entering the new one; passing the current instance is a
            /// no-op, which keeps side effects such as the production-start event from repeating.
            /// </summary>
            public void SetState(ProductionItemState stateToSet)
            {
                if (_currentState == stateToSet)
                {
                    return;
                }

                if (_currentState != null)
                {
                    _currentState.OnStateExit();
                }
                _currentState = stateToSet;
                _currentState.OnStateEnter();
            }

            public void Select()
            {
                if (_currentState != null)
                {
                    _currentState.Select();
                }
            }

            public void OnSelect(bool isSelected)
            {
                if (_currentState != null)
                {
                    _currentState.SetSelectionState(isSelected);
                }
            }

            public void Execute()
            {
                if (_currentState != null)
                {
                    _currentState.Execute();
                }
            }

            /// <summary>
            /// Clearing _currentState means the next SetState will enter its target without calling
            /// OnStateExit on the disposed state.
            /// </summary>
            public void Dispose()
            { 
                if (_currentState == null)
                {
                    return;
                }

                _currentState.Dispose();
                _currentState = null;
            }

            public void Update()
            {
                if (_currentState != null)
                {
                    _currentState.Update();
                }
            }
        }

        [System.Serializable]
        private abstract class ProductionItemState : System.IDisposable
        {
            protected ServerData.Item _item;
            protected Animator _animator;
            
            public abstract void OnStateEnter();
            public abstract void OnStateExit();
            public abstract void Select();
            public abstract void SetSelectionState(bool isSelected);
            public abstract void Execute();

            protected ProductionItemState() { }
            
            /// <summary>
            /// Must run before OnStateEnter, since every state reads _animator and the selectable
            /// ones also read _item.
            /// </summary>
            public void Init(ServerData.Item item, Animator animator)
            {
                _item = item;
                _animator = animator;
            }

            public virtual void Dispose() { }
            public virtual void Update() { }
        }

        [System.Serializable]
        private abstract class ProductionItemSelectableState : ProductionItemState
        {
            protected ProductionItemSelectableState() { }
            
            public override void Select()
            {
                // Sends only the item id; this class shows no local selection change, since
                // selection arrives through the IsSelected stream.
                CommandsStreams.Main.OnNext("ProductionManager.SelectProductionItem", _item.Id);
            }

            public override void SetSelectionState(bool isSelected)
            {
                _animator.SetBool("isSelected", isSelected);
            }
        }

        [System.Serializable]
        private sealed class ProductionItemDummyState : ProductionItemState
        {
            public ProductionItemDummyState() { }
            
            public override void OnStateEnter()
            {
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.Dummy);
            }
            
            public override void OnStateExit()
            {
            }
            
            public override void Select() { }
            public override void SetSelectionState(bool isSelected) { }
            public override void Execute() { }
        }

        [System.Serializable]
        private sealed class ProductionItemProductionReadyState : ProductionItemSelectableState
        {
            public ProductionItemProductionReadyState() { }
            
            public override void OnStateEnter()
            {
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.Default);
            }
            
            public override void OnStateExit()
            {
            }
            
            /// <summary>
            /// Timestamps the request in Unix seconds from TimeManager's clock, truncated to int. A
            /// successful command plays the start-production sound, and errors are silently
            /// ignored.
            /// </summary>
            public override void Execute()
            {
                var timeManager = TimeManager.Get();
                var now = timeManager.Now;
                var timestamp = (int)Utils.GetUnixTimeStampUtc(now);
                var command = new ProductionAddCommand(_item.Id, timestamp)
                {
                    OnSuccess = (data) =>
                    {
                        CommandsStreams.Main.OnNext("SoundManager.EventSoundAction",
                            BaseScene.SoundManager.ActionE.StartProduction);
                    },

                    OnError = (e) => { }
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }

        [System.Serializable]
        private sealed class ProductionItemInProductionState : ProductionItemSelectableState
        {
            private TimeManager _timeManager;
            private System.TimeSpan _duration;
            private System.TimeSpan _totalDuration;
            private ProductionInfo.Slot _slotInProduction;
            [SerializeField] private Image _image;

            public ProductionItemInProductionState() { }

            public override void OnStateEnter()
            {
                // Fetched on entry because UpdateSlotInfo reads Now from it.
                _timeManager = TimeManager.Get();
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.InProduction);
                _image.fillAmount = 0;
                UpdateSlotInfo();
                // Raised on every entry into this state, including re-entry after leaving it.
                CommandsStreams.Main.OnNext("WeaponProductionScreen.EventProductionStart", _item.Id);
            }
            
            public override void OnStateExit()
            {
            }
            
            public override void Execute()
            {
            }
            
            public override void Dispose() { }

            public override void Update()
            {
                // Nothing to do without a slot or once the time is up; nulling the slot at
                // completion keeps the completion event from firing twice.
                if (_slotInProduction == null || _duration <= System.TimeSpan.Zero)
                {
                    return;
                }

                // Counts down by frame time instead of re-reading the clock. Example: a 60 s total
                // with 15 s remaining gives a fill of 1 - 15/60 = 0.75.
                _duration -= System.TimeSpan.FromSeconds(Time.deltaTime);
                if (_duration > System.TimeSpan.Zero)
                {
                    _image.fillAmount = 1f - (float)(_duration.TotalSeconds / _totalDuration.TotalSeconds);
                    return;
                }

                _image.fillAmount = 1.0f;
                _slotInProduction = null;
                // Sent once, when the local countdown first reaches zero.
                CommandsStreams.Main.OnNext("WeaponProductionScreen.EventProductionComplete", _item.Id);
            }

            private void UpdateSlotInfo()
            {
                var userInfo = UserInfo.GetUserInfo();
                // Uses whichever slot user info reports as currently in production; its times are
                // not matched against _item here.
                _slotInProduction = userInfo.ProductionInfo.GetCurrentSlotInProduction();

                if (_slotInProduction == null)
                {
                    return;
                }

                _totalDuration = _slotInProduction.EndTime - _slotInProduction.StartTime;
                // If the end time has already passed, _duration is zero or negative, so Update
                // returns at once and the fill stays at 0.
                _duration = _slotInProduction.EndTime - _timeManager.Now;
            }
        }
        
        [System.Serializable]
        private sealed class ProductionItemUnavailableState : ProductionItemSelectableState
        {
            public ProductionItemUnavailableState() { }

            public override void OnStateEnter()
            {
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.Unavailable);
            }
            
            public override void OnStateExit()
            {
            }
            
            public override void Execute()
            {
            }
        }

        [System.Serializable]
        private sealed class ProductionItemAnnouncedState : ProductionItemSelectableState
        {
            public ProductionItemAnnouncedState() { }
            
            public override void OnStateEnter()
            {
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.Default);
            }
            
            public override void OnStateExit()
            {
            }
            
            public override void Execute()
            {
            }
        }

        [System.Serializable]
        private sealed class ProductionItemProducedState : ProductionItemSelectableState
        {
            public ProductionItemProducedState() { }

            public override void OnStateEnter()
            {
                _animator.SetEnum(ANIMATOR_PARAMETER_STATE, States.Default);
            }

            public override void OnStateExit()
            {
            }

            /// <summary>
            /// Requests taking the produced item; the success callback is empty and errors are
            /// logged through Debug.LogError.
            /// </summary>
            public override void Execute()
            {
                var command = new ProductionTakeItemCommand(_item.Id, false)
                {
                    OnSuccess = (data) => { },
                    OnError = UnityEngine.Debug.LogError
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }
    }
}
