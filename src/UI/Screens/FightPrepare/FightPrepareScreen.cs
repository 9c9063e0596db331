/*
 * Drives the pre-fight preparation screen. InitWithContext reads the user, storage, local game,
 * PvP helper and coop info from the context, picks a slot state, game mode and energy price list,
 * and builds the weapon slots, consumable views and restored item choices. Most interaction
 * arrives as named events on CommandsStreams.Main: some are subscribed in Awake for the object's
 * lifetime, others in OnEnable for the enabled period, and OnDestroy and OnDisable dispose them.
 * Consumable and medkit choices live in SelectedConsumables and SelectedMedkit, and each change is
 * sent to the server unless _allowedSync is false, which bulk updates set to avoid one send per
 * item. Panel visibility is expressed through observables on a FightPrepareAnimatorController
 * built in Awake, and OnButtonOKClick leads through an optional medkit warning to TryToStartFight,
 * which branches on slot state and on PvP or coop state.
 */
namespace UI.Screens.FightPrepare
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Scripts.Common;
    using BaseScene;
    using Coop;
    using GamePlay;
    using JetBrains.Annotations;
    using ServerData;
    using ServerSide;
    using ServerSide.Commands;
    using ServerSide.Time;
    using ServerSide.UserInfoComponents;
    using global::Common.Scheduler;
    using UnityEngine;
    using UnityEngine.AI;
    using UnityEngine.UI;
    using Yarx;
    using Yarx.Subjects;
    using BaseMission;
    using Assault;
    using FightLoadingPvp;
    using Pvp;
    using Story;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Awake and InitWithContext both fetch the Animator with GetComponent, so Unity keeps one on
    /// the same object.
    /// </summary>
    [UnityEngine.RequireComponent(typeof (Animator))]
    [UiScreen(Type = ScreenType.MissionPrepare)]
    public class FightPrepareScreen : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Layout variant chosen in InitWithContext and passed to the animator controller through
        /// _slotState. The WithoutCompanion variants are used when the user owns no companion, and
        /// FirstTerror when coop is disabled in the terror or base defence branch.
        /// </summary>
        public enum FightPrepareSlotState
        {
            Mission,
            Ally,
            Terror,
            Pvp,
            MissionWithoutCompanion,
            TerrorWithoutCompanion,
            FirstTerror,
        }

        /// <summary>
        /// Indexes into _selectionSlots. OnWeaponSelect checks this index against the list size,
        /// but OnCompanionItemClick uses its index unchecked.
        /// </summary>
        private const int WEAPON_SELECTION_SLOT = 0;
        private const int COMPANION_SLOT = 1;

        /// <summary>
        /// Cap on SelectedConsumables for manual picks in OnConsumableTriggerClick.
        /// ProcessConsumablesLimit auto-selects all candidates only when their count is at most
        /// this value.
        /// </summary>
        public const int CONSUMABLES_LIMIT = 3;

        /// <summary>
        /// Event names on CommandsStreams.Main. This screen subscribes to all of them except
        /// EVENT_ON_BEFORE_FIGHT, which it only publishes from TryToStartFight.
        /// </summary>
        public const string EVENT_CONSUMABLE_ACTIVATE = "FightPrepareScreen.eventConsumableActivate";
        public const string EVENT_CONSUMABLE_DEACTIVATE = "FightPrepareScreen.eventConsumableDeactivate";
        public const string EVENT_WEAPON_SELECT = "FightPrepareScreen.eventWeaponSelect";
        public const string EVENT_SELECTION_CLOSE = "FightPrepareScreen.eventSelectionClose";
        public const string EVENT_ON_BEFORE_FIGHT = "FightPrepareScreen.EventOnBeforeFight";
        public const string EVENT_UPDATE_COMPANION_MODEL = "FightPrepareScreen.EventUpdateCompanionModel";
        /// <summary>
        /// EVENT_GET_LOCAL_GAME and EVENT_GET_SELECTED_WEAPONS are request events: the sender
        /// passes a callback, and this screen invokes it with its data.
        /// </summary>
        public const string EVENT_GET_LOCAL_GAME = nameof(FightPrepareScreen) + ".EventGetLocalGame";
        public const string EVENT_GET_SELECTED_WEAPONS = nameof(FightPrepareScreen) + ".EVENT_GET_SELECTED_WEAPONS";
        public const string EVENT_HIDE_ENEMIES = nameof(FightPrepareScreen) + ".EventHideEnemies";

        [SerializeField] private GameObject _consumableSelection;
        [SerializeField] private RawImage _rawImage;
        /// <summary>
        /// Entry WEAPON_SELECTION_SLOT holds the weapon picker and COMPANION_SLOT the companion
        /// picker. HideSelection deactivates every entry.
        /// </summary>
        [SerializeField] private List<GameObject> _selectionSlots;
        [SerializeField] private StorePanel _storePanel;
        [SerializeField] private EnemiesList _enemiesList;
        [SerializeField] private Text _companionNameLabel;
        [SerializeField] private GameObject _companionToogle;
        /// <summary>
        /// Both drag listeners are switched off whenever an overlay (selection, consumables,
        /// enemies) opens and switched back on when it closes, via EnableDragListeners.
        /// </summary>
        [SerializeField] private TouchDragBroadcaster _blakeDragListener;
        [SerializeField] private TouchDragBroadcaster _companionDragListener;
        [SerializeField] private Button _readyButton;
        [SerializeField] private CoopToggle _coopToggle;
        [SerializeField] private CoopController _coopController;
        [SerializeField] private PvpController _pvpController;
        [SerializeField] private Animator _gameModeAnimator;
        [SerializeField] private Animator _enemiesAnimator;
        /// <summary>
        /// UpdateWeaponSlots re-initialises each toggle with _fractions, and
        /// OnEventGetSelectedWeapons asks each toggle for its active weapon, so that result follows
        /// this list's order.
        /// </summary>
        [SerializeField] private List<FightPrepareWeaponToogle> _weaponSelectionToogles;
        [SerializeField] private FightPrepareEnergyIndicator _energyIndicator;
        [SerializeField] private WeaponContainer _weaponContainer;
        [SerializeField] private Transform _consumableList;
        [SerializeField] private GameObject _consumableItem;
        [SerializeField] private GameObject _underlay;

        /// <summary>
        /// Observable screen states handed to FightPrepareAnimatorController in Awake. Values
        /// pushed here in InitWithContext and TryToStartFight reach the animator through that
        /// controller.
        /// </summary>
        private readonly UnityBehavior<FightPrepareSlotState> _slotState = new UnityBehavior<FightPrepareSlotState>(FightPrepareSlotState.Mission);
        private readonly UnityBehavior<bool> _baseDefenceState = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _backToAssaultButtonState = new UnityBehavior<bool>(false);
        
        /// <summary>
        /// Length in seconds of the alpha ramp in FadeOut; it is also the divisor that turns the
        /// remaining time into an alpha.
        /// </summary>
        [SerializeField] private float _fadeOutTime = 0.1f;

        /// <summary>
        /// _subscriptions lives from Awake to OnDestroy; _itemsSubscriptions and _coopSubscriptions
        /// live from OnEnable to OnDisable.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private CompositeDisposable _itemsSubscriptions;
        private CompositeDisposable _coopSubscriptions;
        /// <summary>
        /// Delayed action created by the Ally branch of TryToStartFight; OnDisable disposes it.
        /// </summary>
        private IScheduledAction _fightStartSubscription;

        private UserInfo _userInfo;
        private ILocalGame _localGame;
        private Storage _storage;

        /// <summary>
        /// Lets MakeSound skip the ally sound for the first companion this instance finds.
        /// </summary>
        private bool _firstSelect = true;

        /// <summary>
        /// Chosen non-medkit battle items. Every list command on it triggers SyncWithServer through
        /// the subscription made in Awake.
        /// </summary>
        public ReactiveList<Item> SelectedConsumables = new ReactiveList<Item>();
        /// <summary>
        /// Chosen medkit, or null when none is chosen. It is kept apart from SelectedConsumables
        /// and merged with it only when syncing.
        /// </summary>
        public UnityBehavior<Item> SelectedMedkit = new UnityBehavior<Item>(null);

        private GameObject _activatedButton;
        /// <summary>
        /// Built in InitWithContext from the child buttons, keyed by their Type. ToDictionary
        /// throws on two buttons with the same type, and OnConsumableActivate throws for a type
        /// that has no button.
        /// </summary>
        private Dictionary<ConsumableType, FightPrepareConsumableButton> _consumableButtons;

        private PvpMatchingHelper _pvpMatchingHelper;
        private FightPrepareAnimatorController _animator;
        private MedkitHidder _medkitHidder;
        /// <summary>
        /// True for terror games of complexity at most one and for base defence. It is passed to
        /// the coop toggle and it blocks the coop search branch in TryToStartFight.
        /// </summary>
        private bool _coopDisabled;
        private Fractions _fractions;
        /// <summary>
        /// Created only in the PvP branch of InitWithContext; its PvpSizeses stream feeds
        /// OnPvpSizesChange. OnDisable disposes both the logic and the subscription.
        /// </summary>
        private PvpSchedulerLogic _pvpSchedulerLogic;
        private IDisposable _pvpSchedulerSubscription;
        /// <summary>
        /// Gate for SyncWithServer. It is false while the screen is disabled and during bulk
        /// selection updates, so those changes do not each send a command.
        /// </summary>
        private bool _allowedSync;

        public FightPrepareScreen()
        {
        }

        /// <summary>
        /// The coop toggle is given UpdateModelsOnCoopToggleChangeState as its callback, and every
        /// CoopColorizedButton under this object receives the coop and PvP state streams.
        /// </summary>
        private void Start()
        {
            _coopToggle.Initialize(UpdateModelsOnCoopToggleChangeState);
            var colorizedButtons = GetComponentsInChildren<CoopColorizedButton>();
            foreach (var button in colorizedButtons)
            {
                button.Initialize(_coopController.State, _pvpController.State);
            }
        }

        /// <summary>
        /// Unity runs Awake before OnEnable, so _animator already exists here. Each enable points
        /// the character camera at _rawImage, closes any open picker and refreshes the weapon
        /// slots; the refresh does nothing until _fractions is set. It then hides the enemy list,
        /// subscribes the per-enable events and reopens the sync gate.
        /// </summary>
        private void OnEnable()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", this._rawImage, ScreenType.MissionPrepare);
            this.HideSelection();
            this.UpdateWeaponSlots();
            this._animator.EnemiesShown.OnNext(false);
            this._coopSubscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe(
                    "esrvConnection.coopConfirm",
                    (Callback<CoopInfo>) this.UpdateModelsOnCoopConfirm),
                CommandsStreams.Main.Subscribe(
                    EVENT_UPDATE_COMPANION_MODEL,
                    () => UpdateModelsOnCoopToggleChangeState(_coopToggle.ToogleState.CurrentValue)),
                CommandsStreams.Main.Subscribe(
                    EVENT_HIDE_ENEMIES,
                    this.HideEnemies),
                CommandsStreams.Main.Subscribe(
                    "PvpInfo.EventPvpInfoUpdated",
                    OnPvpInfoUpdated),
            };

            _itemsSubscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe("WeaponIcon.EventSelectWeapon", (Callback<WeaponInfo>) this.OnSelectWeapon),
            };
            // The ready button is shown again on every enable; OnPvpInfoUpdated hides it when the
            // user's PvP state is Start.
            _readyButton.gameObject.SetVisible(true);
            _allowedSync = true;
        }

        /// <summary>
        /// Nothing else in this class shows the button again before the next OnEnable.
        /// </summary>
        private void OnPvpInfoUpdated()
        {
            if (UserInfo.GetUserInfo().PvpInformation.State.CurrentValue == PvpInfo.StateType.Start)
            {
                _readyButton.gameObject.SetVisible(false);
            }
        }

        /// <summary>
        /// Handler for the user's CompanionId stream. It looks up the id in the user's companion
        /// list. A match closes the picker, shows the companion's title and toggle and may play a
        /// sound; an id with no match hides the toggle.
        /// </summary>
        private void OnCompanionSelected(int companionId)
        {
            CompanionInfo selectedCompanion = UserInfo.GetUserInfo().Companions.Find(
                (CompanionInfo companion) => companion.Id == companionId);

            if (selectedCompanion != null)
            {
                HideSelection();
                _companionNameLabel.text = selectedCompanion.Item.Title;
                _companionToogle.SetActive(true);
                MakeSound(selectedCompanion);
            }
            else
            {
                _companionToogle.SetActive(false);
            }
        }

        /// <summary>
        /// The first call after construction only clears _firstSelect; every later call sends the
        /// companion id to the sound manager.
        /// </summary>
        private void MakeSound(CompanionInfo selectedCompanion)
        {
            if (!_firstSelect)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventAllyAddToTeamSound", selectedCompanion.Id);
            }

            _firstSelect = false;
        }

        /// <summary>
        /// Undoes OnEnable and tears down PvP. It resets the camera target, hides enemies, disposes
        /// the per-enable subscriptions, any pending fight-start delay and the PvP scheduler, and
        /// closes the sync gate so selection changes made while hidden are not sent.
        /// </summary>
        private void OnDisable()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
            this.HideEnemies();
            Utils.DisposeAndSetNull(ref this._itemsSubscriptions);
            Utils.DisposeAndSetNull(ref this._coopSubscriptions);
            Utils.DisposeAndSetNull(ref this._fightStartSubscription);
            this._animator.OnDisable();
            _pvpController.gameObject.SetActive(false);
            this._energyIndicator.Dispose();
            Utils.DisposeAndSetNull(ref this._pvpSchedulerLogic);
            Utils.DisposeAndSetNull(ref this._pvpSchedulerSubscription);
            _allowedSync = false;
        }

        /// <summary>
        /// Builds the animator controller from the state observables before any handler can use
        /// _animator, then subscribes the lifetime events. _allowedSync is still false here, so if
        /// the selection streams emit on subscribe, SyncWithServer returns before it reads
        /// _userInfo, which InitWithContext sets later.
        /// </summary>
        private void Awake()
        {
            _storePanel.Initialize();
            // Keeps a storage that was already set, otherwise takes the global one;
            // InitWithContext later replaces it with the one from the context.
            _storage = _storage ?? Storage.GetStorage();
            Animator animator = GetComponent<Animator>();
            this._animator = new FightPrepareAnimatorController(
                animator,
                _enemiesAnimator,
                _gameModeAnimator,
                _storePanel.IsActive,
                _slotState,
                _coopToggle.ToogleState,
                _coopController.State,
                _pvpController.State,
                _baseDefenceState,
                _backToAssaultButtonState);
            // This user info comes from the auth server's current value, not from the context, and
            // it is used here only for companion data.
            UserInfo info = AuthServer.Get().UserInfo.CurrentValue;
            this._subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe(
                    EVENT_CONSUMABLE_ACTIVATE,
                    (Callback<ConsumableType>) this.OnConsumableActivate),
                CommandsStreams.Main.Subscribe(EVENT_CONSUMABLE_DEACTIVATE, (Callback) this.OnConsumableDeactivate),
                CommandsStreams.Main.Subscribe("UIManager.closingScreen", (Callback<ScreenType>) OnUiBackEvent),
                CommandsStreams.Main.Subscribe(
                    "FightPrepareConsumableItem.EventConsumableClick",
                    (Callback<Item, object>) this.OnConsumableClick),
                CommandsStreams.Main.Subscribe(
                    "FightPrepareConsumableItem.EventConsumableTriggerClick",
                    (Callback<Item, object>) OnConsumableTriggerClick),
                CommandsStreams.Main.Subscribe(EVENT_WEAPON_SELECT, (Callback) this.OnWeaponSelect),
                CommandsStreams.Main.Subscribe(EVENT_SELECTION_CLOSE, (Callback) this.HideSelection),
                CommandsStreams.Main.Subscribe(EVENT_GET_LOCAL_GAME, (Callback<Action<ILocalGame>>) this.OnEventGetLocalGame),
                CommandsStreams.Main.Subscribe(EVENT_GET_SELECTED_WEAPONS, (Callback<Action<List<WeaponInfo>>>) this.OnEventGetSelectedWeapons),
                CommandsStreams.Main.Subscribe("FightPrepareWeaponToogle.eventWeaponSwap", (Callback<WeaponInfo>) this.OnSwapWeapon),
                info.CompanionId.Subscribe(this.OnCompanionSelected),
                _animator.SelectionsShown.Subscribe(OnSelectionsShownChange),
                SelectedMedkit.Subscribe(OnChangeSelectedMedkit),
                SelectedConsumables.Subscribe(OnChangeSelectedConsumables)
            };

            // Preload companion prefabs and animator controllers.
            CompanionInfo equippedCompanion = info.GetEquippedCompanion();
            // Model loading is requested only for an equipped companion; with none, the loader
            // gets no event.
            if (equippedCompanion != null)
            {
                CommandsStreams.Main.OnNext("CompanionModelLoader.loadCompanionModel", equippedCompanion);
            }
        }

        /// <summary>
        /// Any list command, whether add, remove or clear, leads to a sync attempt.
        /// </summary>
        private void OnChangeSelectedConsumables(ReactiveListCommand command, Item[] consumables)
        {
            SyncWithServer();
        }

        private void OnChangeSelectedMedkit(Item medkit)
        {
            SyncWithServer();
        }

        /// <summary>
        /// Merges the selected consumables and the medkit into one id set and sends it as a
        /// LastConsumablesSetCommand on the auth server stream. Errors are logged, and the success
        /// callback does nothing.
        /// </summary>
        private void SyncWithServer()
        {
            if (!_allowedSync)
            {
                return;
            }
            // The HashSet collapses duplicates. For example, consumables 5 and 7 with medkit 9
            // give {5, 7, 9}, and an extra copy of 5 adds nothing.
            var union = new HashSet<int>(SelectedConsumables.ToList().ConvertAll(info => info.Id));
            if (SelectedMedkit.CurrentValue != null)
            {
                union.Add(SelectedMedkit.CurrentValue.Id);
            }

            HashSet<int> lastConsumables = new HashSet<int>(_userInfo.LastConsumables.ToList());
            if (!ReferenceEquals(union, lastConsumables))
            {
                var command = new LastConsumablesSetCommand(union.ToArray());
                command.OnSuccess = (data) =>
                {
                };
                command.OnError = Debug.LogError;
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }

        /// <summary>
        /// The underlay follows the shown state of the pickers, so it appears whenever a selection
        /// slot is open.
        /// </summary>
        private void OnSelectionsShownChange(bool value)
        {
            this._underlay.SetActive(value);
        }

        /// <summary>
        /// Changes the menu unit's weapon and records the item id as the last weapon for that
        /// weapon's kind type, so the choice is stored per kind.
        /// </summary>
        private void OnSwapWeapon(WeaponInfo weaponInfo)
        {
            CommandsStreams.Main.OnNext("MenuUnit.changeWeapon", weaponInfo);
            UserInfo.GetUserInfo().LastSelectedWeapons.GetLastWeapon(weaponInfo.ItemWeapon.Kind.Type).OnNext(weaponInfo.Item.Id);
        }

        /// <summary>
        /// A pick from the list is a swap followed by EVENT_SELECTION_CLOSE, which this screen
        /// handles itself with HideSelection.
        /// </summary>
        private void OnSelectWeapon(WeaponInfo weaponInfo)
        {
            this.OnSwapWeapon(weaponInfo);
            CommandsStreams.Main.OnNext(EVENT_SELECTION_CLOSE);
        }

        /// <summary>
        /// Answers EVENT_GET_SELECTED_WEAPONS with one entry per toggle, in the order of
        /// _weaponSelectionToogles.
        /// </summary>
        public void OnEventGetSelectedWeapons(Action<List<WeaponInfo>> callback)
        {
            var weapons = new List<WeaponInfo>();
            foreach (var _weaponSelectionToogle in _weaponSelectionToogles)
            {
                weapons.Add(_weaponSelectionToogle.GetActiveWeapon());
            }

            callback(weapons);
        }

        /// <summary>
        /// Passes null when the context held no local game.
        /// </summary>
        private void OnEventGetLocalGame(Action<ILocalGame> callback)
        {
            callback(this._localGame);
        }

        /// <summary>
        /// A coop confirmation always shows the COOP models in the Waiting state; the CoopInfo
        /// argument is not read.
        /// </summary>
        private void UpdateModelsOnCoopConfirm(CoopInfo coopInfo)
        {
            this.UpdateScreenModels(GameMode.COOP, CoopController.CoopState.Waiting);
        }

        /// <summary>
        /// Maps the toggle to COOP or PVE with CoopState.None. For example, switching to Coop shows
        /// COOP models with None until a confirmation switches them to Waiting.
        /// </summary>
        private void UpdateModelsOnCoopToggleChangeState(CoopToggle.State state)
        {
            var gameMode = state == CoopToggle.State.Coop ? GameMode.COOP : GameMode.PVE;
            this.UpdateScreenModels(gameMode, CoopController.CoopState.None);
        }

        /// <summary>
        /// All model changes go through this single event to the model settings controller.
        /// </summary>
        private void UpdateScreenModels(GameMode gameMode, CoopController.CoopState coopState)
        {
            CommandsStreams.Main.OnNext("FightPrepareScreenModelSettingsController.ShowModels", gameMode, coopState);
        }

        /// <summary>
        /// Opens the companion picker. It marks the pickers as shown, disables character dragging
        /// and moves the slot to the last sibling, so Unity UI draws it above the other children.
        /// </summary>
        [UsedImplicitly]
        public void OnCompanionItemClick()
        {
            this._animator.SelectionsShown.OnNext(true);
            this.EnableDragListeners(false);
            this._selectionSlots[COMPANION_SLOT].transform.SetAsLastSibling();
            this._selectionSlots[COMPANION_SLOT].SetActive(true);
        }

        /// <summary>
        /// Disposes the Awake subscriptions and the animator controller. For an active object,
        /// Unity has already called OnDisable, which disposes the per-enable subscriptions.
        /// </summary>
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
            if (this._animator != null)
            {
                this._animator.Dispose();
            }
        }

        /// <summary>
        /// Saves the terror point's id through LastFightInformation. A null game, a non-terror game
        /// or a terror with no matching point in the user's list saves nothing.
        /// </summary>
        public static void SaveLastTerrorGlobePoint(ILocalGame localGame)
        {
            if (localGame == null)
            {
                return;
            }

            var userInfo = UserInfo.GetUserInfo();
            if (localGame.GetPveType() == LocalGameType.Terror)
            {
                TerrorInfo.Point point = userInfo.TerrorInfo.Points.Find(
                    p => p.TerrorId == localGame.GetId());
                if (point == null)
                {
                    return;
                }
                LastFightInformation.SaveLastTerrorPointId(point.PointId);
            }
        }

        /// <summary>
        /// Receives the screen's context; every other method reads the fields set here. The branch
        /// order decides the mode: a PvP helper wins over coop info, coop info wins over a mission
        /// or mine, and everything else (terror, base defence) falls to the last branch. Each
        /// branch sets the game mode, the slot state and the energy price list, then shared setup
        /// builds the weapons, restores the chosen items and builds the consumable list.
        /// </summary>
        public void InitWithContext(object context)
        {
            _userInfo = context.GetFromContext<UserInfo>();
            _storage = context.GetFromContext<Storage>();
            _localGame = context.GetFromContext<ILocalGame>();
            // Only the indicator's presence matters; its contents are not read.
            bool isConsoleFight = context.GetFromContext<ConsoleFightIndicator>() != null;
            if (_localGame != null)
            {
                _localGame.IsConsoleFight = isConsoleFight;
            }
            _pvpMatchingHelper = context.GetFromContext<PvpMatchingHelper>();
			
            CoopInfo coopInfo = context.GetFromContext<CoopInfo>();
            // Whether the user owns any companion decides between the normal and WithoutCompanion
            // slot variants below.
            bool hasChosenCompanion = _userInfo.Companions.Count > 0;
            _userInfo.SlotRecommendations.Reset();
            // Terror complexity 0 or 1 counts as before the globe. The cast requires every game of
            // Terror type to be a Terror instance, or it throws.
            bool isTerrorBeforeGlobe =_localGame != null &&_localGame.GetPveType() == LocalGameType.Terror && ((Terror) _localGame).Type.Complexity <= 1;
            // && binds tighter than ||, so this reads as isTerrorBeforeGlobe || (game present &&
            // game is base defence).
            _coopDisabled = isTerrorBeforeGlobe || _localGame != null && _localGame.GetPveType() == LocalGameType.BaseDefence;
            _coopToggle.SetIsFirstTerror(_coopDisabled);
            this._energyIndicator.gameObject.SetActive(true);
            // With no local game, the fraction comes from the PvP fight, so the context must hold
            // either a local game or a PvP helper.
            _fractions = _localGame != null ? _localGame.GetFraction() : _pvpMatchingHelper.PvpFight.GetFraction();      
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetFractionBackground", _fractions);
			
            _weaponContainer.Initialize(_storage, _fractions);

            bool isMine = _localGame != null && _localGame.GetPveType() == LocalGameType.Mine;
            bool isPvp = _pvpMatchingHelper != null;


            _baseDefenceState.OnNext(_localGame != null && _localGame.GetPveType() == LocalGameType.BaseDefence);
            GameMode gameMode;
            EnergySettings.Fights settings = _storage.EnergySettings.StartCost;
            // In PvP, the scheduler's size stream calls OnPvpSizesChange, which can later replace
            // _fractions and rebuild the weapon slots.
            if (isPvp)
            {
                gameMode = GameMode.PVP;
                _pvpSchedulerLogic = new PvpSchedulerLogic();
                _pvpSchedulerSubscription = this._pvpSchedulerLogic.PvpSizeses.Subscribe(this.OnPvpSizesChange);
                this._slotState.OnNext(FightPrepareSlotState.Pvp);
                this._energyIndicator.Init(settings.Pvp, true);
            }
            else if (coopInfo != null)
            {
                gameMode = GameMode.COOP;
                this._slotState.OnNext(FightPrepareSlotState.Ally);
                this._coopController.SetAllyPrepare(coopInfo);
                // The ally branch initialises the energy indicator with an empty price list.
                this._energyIndicator.Init(new List<Money>(), false);
                _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, coopInfo);
            }
            else if (_localGame != null && (_localGame.GetPveType() == LocalGameType.Mission || isMine))
            {
                gameMode = GameMode.PVE;
                this._slotState.OnNext(hasChosenCompanion ? FightPrepareSlotState.Mission : FightPrepareSlotState.MissionWithoutCompanion);
                this._energyIndicator.Init(isMine ? settings.Mine : settings.Mission, false);
                _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, _localGame);
            }
            else
            {
                // Terror, base defence and any other remaining game land here, and the root
                // animator gets the EntryNoAlpha trigger.
                GetComponent<Animator>().SetTrigger("EntryNoAlpha");
                gameMode = this._coopDisabled ? GameMode.PVE : GameMode.COOP;
                if (this._coopDisabled)
                {
                    this._slotState.OnNext(FightPrepareSlotState.FirstTerror);
                    if (isTerrorBeforeGlobe)
                    {
                        SaveLastTerrorGlobePoint(_localGame);
                    }
                }
                else
                {
                    // The coop tutorial opens only while CoopTutorialScreen.WasShown reports
                    // false.
                    if (!CoopTutorialScreen.WasShown())
                    {
                        UIManager.OpenScreen(ScreenType.CoopTutorial);
                    }
                    
                    this._slotState.OnNext(hasChosenCompanion ? FightPrepareSlotState.Terror : FightPrepareSlotState.TerrorWithoutCompanion);
                }
                // Base defence uses the Base prices; every other game that reaches this branch
                // uses the Terror prices.
                List<Money> prices = (_localGame != null && _localGame.GetPveType() == LocalGameType.BaseDefence) ? settings.Base : settings.Terror;
                this._energyIndicator.Init(prices, false);
                _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, _localGame);
            }
            // Companion dragging is turned off in PvP.
            _companionDragListener.gameObject.SetActive(!isPvp);

            // The splash screen type is FightLoadBigImage for mine and terror games, and FightLoad
            // otherwise.
            _userInfo.CachedSplashScreenContext.ScreenType = GetScreenType(_localGame);

            this.UpdateScreenModels(gameMode, _coopController.State.CurrentValue);
            this._consumableButtons = this.GetComponentsInChildren<FightPrepareConsumableButton>()
                .ToDictionary(button => button.Type);
            
            // Runs after _fractions is set above, so the null guard in UpdateWeaponSlots lets the
            // toggles initialise here.
            this.UpdateWeaponSlots(true);
            // The saved choices are restored before the list is built, so ProcessConsumablesLimit
            // sees the restored selection and can prune it.
            InitSelectedItems();
            InitConsumableList();
            StartCoroutine(this.FadeOut());
            
            _animator.OnEnable();

            // A terror assault context or a mine game shows the back-to-assault state and sets a
            // close callback. That callback leaves the siege state and closes this screen along
            // with the assault and mine prepare screens.
            bool hasTerrorAssaultContext = context.GetFromContext<TerrorAssaultContext>() != null;
            bool isBackToAssaultState = hasTerrorAssaultContext || isMine;
            if (isBackToAssaultState)
            {
                this._backToAssaultButtonState.OnNext(true);
                CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback",
                    new Action(() =>
                    {
                        CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetSiegeState", false);
                        UIManager.CloseScreen(ScreenType.MissionPrepare);
                        UIManager.CloseScreen(ScreenType.TerrorAssault);
                        UIManager.CloseScreen(ScreenType.MineAttackPrepare);
                    }));
                return;
            }

            this._backToAssaultButtonState.OnNext(false);
        }
        
        /// <summary>
        /// Restores the consumables last saved on the user. A medkit id becomes SelectedMedkit, and
        /// the last medkit wins if there are several; any other id is added only while the user
        /// still holds at least one. Sync is off during the loop so the restore sends nothing back,
        /// and it is set to true at the end whatever it was before.
        /// </summary>
        private void InitSelectedItems()
        {
            _allowedSync = false;
            SelectedConsumables.Clear();
            using (var enumerator = _userInfo.LastConsumables.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var itemId = enumerator.Current;
                    var item = _storage.Items[itemId];
                    if (item.IsMedicItem())
                    {
                        SelectedMedkit.CurrentValue = item;
                        continue;
                    }

                    var info = _userInfo.Items.Find(info1 => info1.Id == itemId);
                    if (info.Count.CurrentValue > 0)
                    {
                        SelectedConsumables.Add(item);
                    }
                }
            }

            _allowedSync = true;
        }

        /// <summary>
        /// Rebuilds the consumable views. It destroys the existing ones, inactive ones included,
        /// then adds each battle item the user holds that is not hidden on the reward screen, in
        /// descending battle order. When the user holds no medkit at all, the smallest medkit is
        /// still listed if it passes the other filters.
        /// </summary>
        private void InitConsumableList()
        {
            foreach (FightPrepareConsumableItem view in _consumableList.GetComponentsInChildren<FightPrepareConsumableItem>(true))
            {
                UnityEngine.Object.Destroy(view.gameObject);
            }

            var items = _userInfo.Items.ToList();
            
            // True if at least one medic item has a positive count; only then is the zero-count
            // smallest medkit left out.
            var hasMedkits = items.Count(info => info.Item.IsMedicItem() && info.Count.CurrentValue > 0) > 0;
            var consumables = items
                .FindAll(
                    info => !info.Item.ShouldHideOnRewardScreen && info.Item.IsBattleItem() &&
                         (info.Count.CurrentValue > 0 || !hasMedkits && info.Item.Id == _userInfo.SmallestMedkit.Item.Id))
                .OrderByDescending(info => info.Item.GetBattleOrder());

            foreach (ServerSide.UserInfoComponents.ItemInfo info in consumables)
            {
                AddConsumable(info);
            }
            ProcessConsumablesLimit();
        }
            
        /// <summary>
        /// Auto-selects when the choice is forced. A single medkit view is locked and becomes
        /// SelectedMedkit. If there are at most CONSUMABLES_LIMIT consumable views, all of them are
        /// locked and selected, any selected item without a view is removed, and one sync follows.
        /// For example, two views are both locked and selected; with four, the method returns after
        /// the medkit step and the user chooses.
        /// </summary>
        private void ProcessConsumablesLimit()
        {
            var consumables = _consumableList.GetComponentsInChildren<FightPrepareConsumableItem>(true).ToList();
            var medics = consumables.FindAll(view => view.CheckboxState == FightPrepareConsumableItem.CheckboxStateE.IsMedkit);
            
            if (medics.Count == 1)
            {
                var medItem = medics.First();
                medItem.CheckboxState = FightPrepareConsumableItem.CheckboxStateE.Locked;
                SelectedMedkit.OnNext(medItem.Info.Item);
            }

            var views = consumables.FindAll(view => view.CheckboxState == FightPrepareConsumableItem.CheckboxStateE.IsConsumable);
            if (views.Count > CONSUMABLES_LIMIT)
            {
                return;
            }
            // Saves the gate and closes it so the adds and removes below do not each sync; the
            // saved value is restored and a single SyncWithServer call follows.
            bool sync = _allowedSync;
            _allowedSync = false;
            foreach (var view in views)
            {
                view.CheckboxState = FightPrepareConsumableItem.CheckboxStateE.Locked;
                if (!SelectedConsumables.Contains(view.Info.Item))
                {
                    SelectedConsumables.Add(view.Info.Item);
                }
            }
            List<Item> activeConsumableItems = views.ConvertAll(input => input.Info.Item);
            // Items are collected here and removed in a separate loop, so SelectedConsumables is
            // not changed while it is being enumerated.
            List<Item> selectedToDelete = new List<Item>();
            foreach (var item in SelectedConsumables)
            {
                if (!activeConsumableItems.Contains(item))
                {
                    selectedToDelete.Add(item);
                }
            }

            foreach (var toDelete in selectedToDelete)
            {
                SelectedConsumables.Remove(toDelete);
            }


            _allowedSync = sync;
            SyncWithServer();
        }

        /// <summary>
        /// Instantiates one item view under the list and initialises it with the item info, the
        /// list's parent and this screen. The as-cast passes null when that parent is not a
        /// RectTransform.
        /// </summary>
        private void AddConsumable(ServerSide.UserInfoComponents.ItemInfo item)
        {
            Transform consumableContainer = this._consumableList;
            GameObject consumable = UnityEngine.Object.Instantiate(this._consumableItem, consumableContainer, false);
            FightPrepareConsumableItem consumableView = consumable.GetComponent<FightPrepareConsumableItem>();
            consumableView.Init(item, consumableContainer.parent as RectTransform, this);
            consumable.GetComponentAlways<CoopColorizedButton>();
        }

        /// <summary>
        /// Applies a new PvP size setting. It switches to its fraction, updates the matching
        /// helper, background, weapon container, PvP controller and splash context, and rebuilds
        /// the weapon slots. When an earlier value exists and differs by reference, the user leaves
        /// any group unless the controller is in Prepare, and the new season popup opens with the
        /// current sizes.
        /// </summary>
        private void OnPvpSizesChange(PvpSizes current)
        {
            PvpSizes previous = _pvpSchedulerLogic.PvpSizeses.PrevValue;
            _fractions = current.Fraction;
            _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, _pvpMatchingHelper);
            this._pvpMatchingHelper.Update(current);
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetFractionBackground", _fractions);
            this._weaponContainer.Initialize(_storage, _fractions);
            this._pvpController.Init(this._animator, this._pvpMatchingHelper, GetScreenType(_localGame));
            _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, _pvpMatchingHelper);
            if (previous != null && !ReferenceEquals(previous, current))
            {
                if (this._pvpController.State.CurrentValue != PvpController.PvpState.Prepare)
                {
                    this._pvpController.LeaveGroup(false, true);
                }
                UIManager.OpenScreen(ScreenType.NewPvpSeasonInfoPopUp, Utils.WrapToContext(new object[] { current }));
            }
            UpdateWeaponSlots(true);
        }

        /// <summary>
        /// Ramps the CanvasGroup alpha from 0 to 1 over _fadeOutTime of game time, one step per
        /// frame. For example, with 0.1 s and 0.02 s frames, the timer goes 0.08, 0.06, … 0, giving
        /// alpha 0.2, 0.4, … 1.0. Without a CanvasGroup, nothing changes.
        /// </summary>
        private IEnumerator FadeOut()
        {
            float timer = this._fadeOutTime;
            CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                yield break;
            }
            canvasGroup.alpha = 0.0f;
            while (timer > 0f)
            {
                yield return null;
                // The clamp at zero makes the last step set alpha to exactly 1.
                timer = Mathf.Max(0.0f, timer - GameTime.DeltaTime);
                float alpha = 1f - timer / this._fadeOutTime;
                canvasGroup.alpha = alpha;
            }
        }

        /// <summary>
        /// Also the EVENT_SELECTION_CLOSE handler. It hides every selection slot and re-enables
        /// dragging.
        /// </summary>
        public void HideSelection()
        {
            this._animator.SelectionsShown.OnNext(false);
            this.EnableDragListeners(true);
            this._selectionSlots.ForEach(selectionList => { selectionList.SetActive(false); });
        }

        /// <summary>
        /// Ignored during a PvP countdown and while the coop controller is searching or waiting.
        /// </summary>
        private void OnWeaponSelect()
        {
            bool isPvpCountdown = _pvpController.State.CurrentValue == PvpController.PvpState.Countdown;
            bool isCoopLock = _coopController.State.CurrentValue == CoopController.CoopState.Search
                || _coopController.State.CurrentValue == CoopController.CoopState.Waiting;

            if (isPvpCountdown || isCoopLock)
            {
                return;
            }
            // Checks the index against the serialized list size and logs instead of throwing.
            if (WEAPON_SELECTION_SLOT >= this._selectionSlots.Count)
            {
                Debug.LogError($"Invalid slot {WEAPON_SELECTION_SLOT}, max allowed: {this._selectionSlots.Count}.");
            }
            else
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.FightPrepareShowWeaponsList);
                this._animator.SelectionsShown.OnNext(true);
                this.EnableDragListeners(false);
                this._selectionSlots[WEAPON_SELECTION_SLOT].transform.SetAsLastSibling();
                this._selectionSlots[WEAPON_SELECTION_SLOT].SetActive(true);
            }
        }

        /// <summary>
        /// Opens the item's info screen with the caller's context, except during a PvP countdown.
        /// </summary>
        private void OnConsumableClick(Item item, object context)
        {
            if (this._pvpController.State.CurrentValue == PvpController.PvpState.Countdown)
            {
                return;
            }
            UIManager.OpenScreen(item.GetInfoScreenType(), context);
        }

        /// <summary>
        /// Toggles an item. A medkit toggles SelectedMedkit: clicking the selected one clears it,
        /// and clicking another replaces it. Any other item toggles its membership in
        /// SelectedConsumables, and adds are ignored once CONSUMABLES_LIMIT items are chosen. For
        /// example, with 3 chosen, a fourth click does nothing, while clicking one of the three
        /// removes it.
        /// </summary>
        private void OnConsumableTriggerClick(Item item, object context)
        {
            if (item.IsMedicItem())
            {
                // The check compares references, so a second click deselects only when it passes
                // the same Item instance.
                if (ReferenceEquals(SelectedMedkit.CurrentValue, item))
                {
                    SelectedMedkit.OnNext(null);
                }
                else
                {
                    SelectedMedkit.CurrentValue = item;
                }

                return;
            }

            if (SelectedConsumables.Contains(item))
            {
                SelectedConsumables.Remove(item);
            }
            else
            {
                if (SelectedConsumables.Count < CONSUMABLES_LIMIT)
                {
                    SelectedConsumables.Add(item);
                }
            }
        }

        /// <summary>
        /// With no fraction yet, the toggles are left as they are; otherwise each is initialised
        /// with the fraction and the transition flag.
        /// </summary>
        private void UpdateWeaponSlots(bool prepareForInstantTransition = false)
        {
            if (_fractions == null)
            {
                return;
            }
            foreach (var toogle in _weaponSelectionToogles)
            {
                toogle.Init(_fractions, prepareForInstantTransition);
            }
        }

        /// <summary>
        /// Turns the closing of the MissionPrepare screen into EVENT_CONSUMABLE_DEACTIVATE, so an
        /// open consumable panel closes with it.
        /// </summary>
        private static void OnUiBackEvent(ScreenType screenType)
        {
            if (screenType == ScreenType.MissionPrepare)
            {
                CommandsStreams.Main.OnNext(EVENT_CONSUMABLE_DEACTIVATE);
            }
        }

        public void OnConsumableDeactivate()
        {
            this._animator.ConsumablesShown.OnNext(false);
            this.EnableDragListeners(true);
            this._activatedButton = null;
        }

        /// <summary>
        /// Opens the store panel for a consumable type and brings the selection panel and that
        /// type's button to the front. The type must have an entry in _consumableButtons.
        /// </summary>
        private void OnConsumableActivate(ConsumableType type)
        {
            this._animator.ConsumablesShown.OnNext(true);
            this.EnableDragListeners(false);
            this._consumableSelection.transform.SetAsLastSibling();
            this._activatedButton = this._consumableButtons[type].gameObject;
            this._activatedButton.transform.SetAsLastSibling();
            this._storePanel.UpdateView(type);
        }

        /// <summary>
        /// Toggles the enemy list according to its current shown state, sending the matching sound
        /// first.
        /// </summary>
        [UsedImplicitly]
        public void OnShowEnemies()
        {
            if (this._animator.EnemiesShown.CurrentValue)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.FightPrepareHideEnemies);
                this.HideEnemies();
            }
            else
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.FightPrepareShowEnemies);
                this.ShowEnemies();
            }
        }

        /// <summary>
        /// Fills the enemy list with the battle at the user's current fight index, so it
        /// dereferences _localGame and needs one to be set.
        /// </summary>
        private void ShowEnemies()
        {
            this._enemiesAnimator.transform.SetAsLastSibling();
            this._animator.EnemiesShown.OnNext(true);
            var currentIndex = _localGame.GetCurrentFightIndex(_userInfo);
            _enemiesList.Initialize(_localGame.GetBattle(currentIndex));
            this.EnableDragListeners(false);
        }

        /// <summary>
        /// Also the EVENT_HIDE_ENEMIES handler, and OnDisable calls it as well.
        /// </summary>
        public void HideEnemies()
        {
            this._animator.EnemiesShown.OnNext(false);
            this.EnableDragListeners(true);
        }

        /// <summary>
        /// Both character drag listeners switch together.
        /// </summary>
        private void EnableDragListeners(bool enable)
        {
            this._blakeDragListener.enabled = enable;
            this._companionDragListener.enabled = enable;
        }

        /// <summary>
        /// When a warning is due, it opens NoMedkitItems with TryToStartFight as its callback;
        /// otherwise it starts directly.
        /// </summary>
        [UsedImplicitly]
        public void OnButtonOKClick()
        {
            if (ShouldWarnAboutMedpacks())
            {
                UIManager.OpenScreen(ScreenType.NoMedkitItems, Utils.WrapToContext(new object[] { new Action(TryToStartFight) }));
            }
            else
            {
                TryToStartFight();
            }
        }

        /// <summary>
        /// Warns when no usable medkit is selected, the user owns a medkit or has the workshop
        /// button unlocked, and no coop session is active. In PvP it never warns while searching a
        /// group or counting down, where TryToStartFight leaves the group or does nothing. For
        /// example, no medkit selected, one owned and a PVE game give a warning.
        /// </summary>
        private bool ShouldWarnAboutMedpacks()
        {
            bool isPvp = _pvpMatchingHelper != null;
            if (isPvp && _pvpController.State.CurrentValue.IsOneOf(
                PvpController.PvpState.SearchGroup,
                PvpController.PvpState.Countdown))
            {
                return false;
            }
            bool hasMedpacks = _userInfo.Items.Find(info => info.Item.IsMedicItem() && info.Count.CurrentValue > 0) != null;
            Item selectedMedkit = SelectedMedkit.CurrentValue;
            // True when nothing is selected or the selected medkit's count for the local user is
            // zero.
            bool haveSelectedMedpack = selectedMedkit == null || selectedMedkit.CountForLocalUser() == 0;
            bool hasUnlockedMedPack = _userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.WorkshopButton);
            // Coop counts only when the toggle is on coop and the controller has left the None
            // state.
            bool isCooperation = _coopToggle.IsCoop() && _coopController.State.CurrentValue != CoopController.CoopState.None;
            return haveSelectedMedpack && (hasMedpacks || hasUnlockedMedPack) && !isCooperation;
        }

        /// <summary>
        /// Checks energy first; without enough, it opens the restore popup and returns before
        /// EVENT_ON_BEFORE_FIGHT is sent. The Ally state then starts the coop fight. Other states
        /// act by mode: PvP toggles between searching and leaving a group, a coop-enabled terror
        /// toggles between starting and closing a coop search, and anything else starts the mission
        /// through the splash screen.
        /// </summary>
        public void TryToStartFight()
        {
            if (!this._energyIndicator.IsEnoughEnergy)
            {
                UIManager.OpenScreen(ScreenType.RestoreEnergyPopup);
                return;
            }
            CommandsStreams.Main.OnNext(EVENT_ON_BEFORE_FIGHT);
            bool isPvp = _pvpMatchingHelper != null;
            switch (this._slotState.CurrentValue)
            {
                case FightPrepareSlotState.Ally:
                    // Only the 10 second delayed action re-enables the button and hides the
                    // loader.
                    _readyButton.interactable = false;
                    LoaderScreenController.ShowLoader(this);
                    Action onShedulerResetAction = () =>
                    {
                        _readyButton.interactable = true;
                        LoaderScreenController.HideLoader(this);
                    };
                    _fightStartSubscription = ScheduledActionFactory.CreateDelayedAction(onShedulerResetAction, 10f);
                    CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _fightStartSubscription);
                    _userInfo.CachedSplashScreenContext.ScreenType = GetScreenType(_localGame);
                    // The loading screen opens before the start command is sent; a server error
                    // closes it again and logs the error.
                    UIManager.OpenScreen(GetScreenType(_localGame), _userInfo.CachedSplashScreenContext.CreateDefault(), false);
                    var startCoop = new CoopStartCommand()
                    {
                        OnSuccess = (data) => { },
                        OnError = error =>
                        {
                            UIManager.CloseScreen(GetScreenType(_localGame));
                            Debug.LogError(error);
                        }
                    };
                    CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", startCoop);
                    break;
                default:
                    if (isPvp)
                    {
                        if (_pvpController.State.CurrentValue == PvpController.PvpState.Countdown)
                        {
                            break;
                        }
                        if (this._pvpController.State.CurrentValue == PvpController.PvpState.SearchGroup)
                        {
                            _pvpController.LeaveGroup(false, true);
                        }
                        else
                        {
                            _pvpController.StartPvpSearch();
                        }
                    }
                    else if (this._coopToggle.IsCoop() && _localGame.GetPveType() == LocalGameType.Terror && !_coopDisabled)
                    {
                        // With no coop state, the press starts a search; in any other coop state
                        // it acts as the close button.
                        if (_coopController.State.CurrentValue == CoopController.CoopState.None)
                        {
                            _coopController.Search(_localGame);
                        }
                        else
                        {
                            _coopController.OnCloseButtonClicked();
                        }
                    }
                    else
                    {
                        MissionStarter.StartThroughSplashScreen(_localGame);
                    }
                    break;
            }
        }

        /// <summary>
        /// Cancels coop, leaves the siege transition state and closes this screen after a 0.25
        /// second delay through the scheduler.
        /// </summary>
        [UsedImplicitly]
        public void OnBackToAssaultClick()
        {
            _coopController.Cancel(false, false);
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetSiegeState", false);
            IScheduledAction action =
                ScheduledActionFactory.CreateDelayedAction(() =>
                {
                    UIManager.CloseScreen(ScreenType.MissionPrepare);

                }, 0.25f);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
        }

        /// <summary>
        /// Unity calls this while the Animator is active, and defining it hands root motion to
        /// script; here it only forwards the call to the controller.
        /// </summary>
        void OnAnimatorMove()
        {
            _animator.TryUpdateAnimator();
        }

        /// <summary>
        /// Mine and terror games use FightLoadBigImage; every other game, and a null game, use
        /// FightLoad.
        /// </summary>
        public static ScreenType GetScreenType(ILocalGame localGame)
        {
            var ret = ScreenType.FightLoad;
            if (localGame != null)
            {
                switch (localGame.GetPveType())
                {
                    case LocalGameType.Mine:
                    case LocalGameType.Terror:
                    {
                        ret = ScreenType.FightLoadBigImage;
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
