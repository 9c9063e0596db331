/*
 * Runs scripted tutorial stories. Each Story is an ordered list of StoryItems, and each item's
 * type picks a handler that opens an overlay, changes game or UI state, or activates an
 * InterfaceMap that waits for gameplay events. Outside code drives the controller through start,
 * progress, break, pause and continue events on CommandsStreams.Main, while UI and gameplay events
 * re-evaluate the active map or meet one of its finish conditions. Progress is kept in
 * UserInfo.Tutorials as the running item's index plus one and is sent to the server as a command.
 * Only one story runs at a time, in the _current* fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Scheduler;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Time;
using Tools;
using UI.Screens;
using UI.Screens.Dialog;
using UI.Screens.Story;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Network;
using static Network.AI.Blackboard;
using Network.Client.Movement;
using Random = UnityEngine.Random;
using Assets.Scripts.Common;

namespace UI
{
    public class StoryController : MonoBehaviour
    {
        #region Types

        /// <summary>
        /// Selects which StoryItem content field is live and which handler runs. A new value also
        /// needs a StoryItem field, a GetContent case, a PropertyNames entry and an
        /// _storyItemHandlers entry; without the last two, GetContent and ProcessStoryItem throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public enum StoryItemTypeE
        {
            Dialog,
            ShowPrefab,
            HighlightButton,
            HighlightUnit,
            ModifyBlackboard,
            ToggleObjects,
            MarkInterfaceAsUnlocked,
            MoveByMap,
            Idle,
            UnlockMissions,
            ShowLockedInterface,
            LockInterface,
            LockMissions,
            PushIncomingDialog,
            HighlightElement,
            ControlAiming,
            ToggleObjectsById,
        }

        /// <summary>
        /// Kept on StoryItemHighlightUnit and handed to the highlight overlay inside the item;
        /// nothing in this class reads it.
        /// </summary>
        public enum TriggerTypeE
        {
            Click,
            Collider,
            FireAndDelay,
        }

        /// <summary>
        /// Checked by CheckStartCondition when a story starts. Every listed condition must hold, so
        /// an empty list always passes, and None falls through to true.
        /// </summary>
        public enum StartConditionE
        {
            None,
            PlayerIsStanding,
            PlayerAtLastLeftPoint,
            PlayerAtLastRightPoint
        }

        /// <summary>
        /// Fields shared by all item contents. Delay is the number of seconds that self-advancing
        /// handlers pass to RunNextStoryItemWithDelay, where zero advances at once. Description
        /// travels with the progress commands built in SetStoryProgress and SaveTutorialProgress.
        /// </summary>
        [Serializable]
        public class StoryItemBase
        {
            public string Description;
            public float Delay;
        }

        [Serializable]
        public class StoryItemDialog : StoryItemBase
        {
            /// <summary>
            /// Matched against the Code of the storage dialogs in ShowDialog. If no dialog matches,
            /// the Dialog screen gets null as its first context object.
            /// </summary>
            public string DialogCode;
        }

        [Serializable]
        public class StoryItemPrefab : StoryItemBase
        {
            /// <summary>
            /// Passed as the first context object to TutorialPrefabWrapper, followed by the whole
            /// content object, so AdditionalPrefab reaches the screen only through that second
            /// object.
            /// </summary>
            public GameObject Prefab;

            public GameObject AdditionalPrefab;
        }

        [Serializable]
        public class StoryItemHighlightButton : StoryItemBase
        {
            /// <summary>
            /// The phrase code is passed to the overlay separately from the item. The rest of this
            /// content is read only by the overlay screen.
            /// </summary>
            public string PhraseCode;
            public string ButtonIdentifier;
            public float Duration;

            public GameObject AdditionalPrefab;
        }

        [Serializable]
        public class StoryItemHighlightUnit : StoryItemBase
        {
            /// <summary>
            /// Sent to TutorialHighlightUnitWrapper with the found unit. UnitIdentifier is resolved
            /// through TutorialUnit.FindUnit before the overlay opens.
            /// </summary>
            public string PhraseCode;
            public string UnitIdentifier;
            public TriggerTypeE TriggerType;
            public float Duration;
            public bool ShowOnlyCircle;

            public bool ShowOnlyHint;

            public GameObject AdditionalPrefab;
        }

        [Serializable]
        public class StoryItemHighlightElement : StoryItemBase
        {
            public string PhraseCode;
            public string ElementIdentifier;

            public GameObject AdditionalPrefab;

            /// <summary>
            /// Two highlight-element contents are equal when they target the same
            /// ElementIdentifier, whatever their phrase or prefab. ProcessCurrentInterfaceMap
            /// compares contents through StoryItemBase with ==, which stays a reference comparison
            /// and ignores this override.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as StoryItemHighlightElement;
                if (other == null) { return false; }
                return ElementIdentifier == other.ElementIdentifier;
            }
        }

        [Serializable]
        public class StoryItemModifyBlackboard: StoryItemBase
        {
            /// <summary>
            /// Matched against TutorialUnit.Identifier. The whole content, including Param and
            /// Value, is sent with EVENT_CHANGE_BLACKBOARD for the matching unit's Id.
            /// </summary>
            public string UnitIdentifier;
            public Parameters Param;
            public int Value;
        }

        [Serializable]
        public class StoryItemToggleObjects: StoryItemBase
        {
            public bool Activate;
            public GameObject[] Objects;
        }

        [Serializable]
        public class StoryItemToggleObjectsById : StoryItemBase
        {
            public bool Activate;
            /// <summary>
            /// Matched against TutorialCanvasObject.Identifier. Every canvas object that reports
            /// this identifier is scaled.
            /// </summary>
            public string Identifier;
        }


        [Serializable]
        public class StoryItemMarkInterfaceAsUnlocked : StoryItemBase
        {
            [ReadOnly][Obsolete]
            public string Identifier;

            [SerializeField]
            private InterfaceLockersState.UnlockableItems _unlockableItem;

            /// <summary>
            /// When the serialized enum is still None, parses the legacy Identifier string into the
            /// enum and caches it in the field, so later reads skip the parse. Enum.Parse throws if
            /// Identifier is null or names no member, so an item with neither value set fails on
            /// first read.
            /// </summary>
            public InterfaceLockersState.UnlockableItems UnlockableItem
            {
                get
                {
                    if (_unlockableItem == InterfaceLockersState.UnlockableItems.None)
                    {
                        _unlockableItem = (InterfaceLockersState.UnlockableItems) Enum.Parse(typeof(InterfaceLockersState.UnlockableItems), Identifier);
                    }

                    return _unlockableItem;
                }
            }
        }

        [Serializable]
        public class StoryItemLockInterface : StoryItemBase
        {
            [Obsolete]
            public string Identifier;

            [SerializeField]
            private InterfaceLockersState.UnlockableItems _unlockableItem;

            /// <summary>
            /// Uses the same legacy-string fallback and caching as
            /// StoryItemMarkInterfaceAsUnlocked.UnlockableItem.
            /// </summary>
            public InterfaceLockersState.UnlockableItems UnlockableItem
            {
                get
                {
                    if (_unlockableItem == InterfaceLockersState.UnlockableItems.None)
                    {
                        _unlockableItem = (InterfaceLockersState.UnlockableItems)Enum.Parse(typeof(InterfaceLockersState.UnlockableItems), Identifier);
                    }

                    return _unlockableItem;
                }
            }
        }

        [Serializable]
        public class StoryItemMoveByMap : StoryItemBase
        {
            /// <summary>
            /// When this is null, ProcessMoveByMapItem activates nothing and moves on after Delay.
            /// </summary>
            public InterfaceMap Map;
        }

        [Serializable]
        public class StoryItemIdle : StoryItemBase
        {
            /// <summary>
            /// The wait in seconds before advancing. ProcessIdleItem uses this value, not the
            /// inherited Delay.
            /// </summary>
            public float Time;
        }

        [Serializable]
        public class StoryItemUnlockMissions : StoryItemBase
        {
        }

        [Serializable]
        public class StoryItemShowLockedInterface : StoryItemBase
        {
            [Obsolete]
            public string Identifier;

            [SerializeField]
            private InterfaceLockersState.UnlockableItems _unlockableItem;

            /// <summary>
            /// Uses the same legacy-string fallback and caching as
            /// StoryItemMarkInterfaceAsUnlocked.UnlockableItem.
            /// </summary>
            public InterfaceLockersState.UnlockableItems UnlockableItem
            {
                get
                {
                    if (_unlockableItem == InterfaceLockersState.UnlockableItems.None)
                    {
                        _unlockableItem = (InterfaceLockersState.UnlockableItems)Enum.Parse(typeof(InterfaceLockersState.UnlockableItems), Identifier);
                    }

                    return _unlockableItem;
                }
            }
        }

        [Serializable]
        public class StoryItemLockMissions : StoryItemBase
        {
        }

        [Serializable]
        public class StoryItemPushIncomingDialod : StoryItemBase
        {
        	[ShowStorageSelect(ShowStorageSelect.CollectionE.IncomingDialog)]
            public int IncomingDialogId;
        }

        [Serializable]
        public class ControlAiming : StoryItemBase
        {
            /// <summary>
            /// Stored inverted in the static IsAimingDisabled.
            /// </summary>
            public bool SetEnabled;
        }

        /// <summary>
        /// Holds one field per content type so Unity can serialize any of them. Only the field
        /// chosen by StoryItemType is read, through GetContent or directly by that type's handler.
        /// </summary>
        [Serializable]
        public class StoryItem
        {
            public StoryItemTypeE StoryItemType;

            public StoryItemDialog StoryItemDialog;
            public StoryItemPrefab StoryItemPrefab;
            public StoryItemHighlightButton StoryItemHighlightButton;
            public StoryItemHighlightUnit StoryItemHighlightUnit;
            public StoryItemModifyBlackboard StoryItemModifyBlackboard;
            public StoryItemToggleObjects StoryItemToggleObjects;
            public StoryItemToggleObjectsById StoryItemToggleObjectsById;
            public StoryItemMarkInterfaceAsUnlocked StoryItemMarkInterfaceAsUnlocked;
            public StoryItemMoveByMap StoryItemMoveByMap;
            public StoryItemIdle StoryItemIdle;
            public StoryItemUnlockMissions StoryItemUnlockMissions;
            public StoryItemShowLockedInterface StoryItemShowLockedInterface;
            public StoryItemLockInterface StoryItemLockInterface;
            public StoryItemLockMissions StoryItemLockMissions;
            public StoryItemPushIncomingDialod StoryItemPushIncomingDialod;
            public StoryItemHighlightElement StoryItemHighlightElement;
            public ControlAiming ControlAiming;

            /// <summary>
            /// Returns the live content for StoryItemType, which is null if that field was never
            /// filled. ProcessCurrentInterfaceMap compares these references, and the progress
            /// commands read Description from them.
            /// </summary>
            public StoryItemBase GetContent()
            {
                switch (StoryItemType)
                {
                    case StoryItemTypeE.Dialog: return StoryItemDialog;
                    case StoryItemTypeE.ShowPrefab: return StoryItemPrefab;
                    case StoryItemTypeE.HighlightButton: return StoryItemHighlightButton;
                    case StoryItemTypeE.HighlightUnit: return StoryItemHighlightUnit;
                    case StoryItemTypeE.ModifyBlackboard: return StoryItemModifyBlackboard;
                    case StoryItemTypeE.ToggleObjects: return StoryItemToggleObjects;
                    case StoryItemTypeE.ToggleObjectsById: return StoryItemToggleObjectsById;
                    case StoryItemTypeE.MarkInterfaceAsUnlocked: return StoryItemMarkInterfaceAsUnlocked;
                    case StoryItemTypeE.MoveByMap: return StoryItemMoveByMap;
                    case StoryItemTypeE.Idle: return StoryItemIdle;
                    case StoryItemTypeE.UnlockMissions: return StoryItemUnlockMissions;
                    case StoryItemTypeE.ShowLockedInterface: return StoryItemShowLockedInterface;
                    case StoryItemTypeE.LockInterface: return StoryItemLockInterface;
                    case StoryItemTypeE.LockMissions: return StoryItemLockMissions;
                    case StoryItemTypeE.PushIncomingDialog: return StoryItemPushIncomingDialod;
                    case StoryItemTypeE.HighlightElement: return StoryItemHighlightElement;
                    case StoryItemTypeE.ControlAiming: return ControlAiming;
                }
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Ties a story to a mission fight. With SaveOnFinishMission set, step progress goes to the
        /// server only as statistics, persisted unlocks wait for OnGameOver, the story is marked
        /// finished there on a won fight, and OnMissionBreak removes its progress.
        /// </summary>
        [Serializable]
        public class FightSettings
        {
            public bool SaveOnFinishMission;
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Missions)]
            public int MissionId;
            /// <summary>
            /// One-based. OnGameOver compares it with GetCurrentFightIndex + 1. For example,
            /// FightNumber 2 matches once the current fight index is 1 or more.
            /// </summary>
            public int FightNumber;
        }

        /// <summary>
        /// The Identifier is also the story's key in UserInfo.Tutorials and the payload of the
        /// start, progress and finish events.
        /// </summary>
        [Serializable]
        public class Story
        {
            public string Identifier;
            /// <summary>
            /// When set, unfinished progress is dropped instead of resumed, both in
            /// DelayedContinueUnfinishedStory and in OnMissionBreak.
            /// </summary>
            public bool ResetIfUnfinished;
            public FightSettings FightSettings;
            public List<StartConditionE> StartConditions;
            public List<StoryItem> StoryItems;
        }
        #endregion

        /// <summary>
        /// Event names on CommandsStreams.Main. Start, progress, break, pause, continue and refresh
        /// are subscribed here, and finish and change-blackboard are raised from here.
        /// </summary>
        public const string EVENT_STORY_START = "StoryController.EventStoryStart";
        public const string EVENT_STORY_PROGRESS = "StoryController.EventStoryProgress";
        public const string EVENT_STORY_FINISH = "StoryController.EventStoryFinish";
        public const string EVENT_CHANGE_BLACKBOARD = "StoryController.EventChangeBlackboard";
        public const string EVENT_REFRESH_INTERFACE_MAP = "StoryController.EventRefreshInterfaceMap";
        public const string EVENT_CONTINUE_UNFINSHED_STORY = "StoryController.EventCenterLoaded";
        public const string EVENT_BREAK_STORY = "StoryController.EventBreakStory";
        public const string EVENT_PAUSE_STORY = "StoryController.EventPauseStory";
        public const string EVENT_BREAK_MISSION = "StoryController.EventExitMission";

        /// <summary>
        /// Both carry a unit identifier and close a map whose ClickUnitWithId condition names that
        /// unit, but only the raycast handler also advances the story.
        /// </summary>
        public const string EVENT_CLICK_UNIT_WITH_ID = "StoryController.EventClickUnitWithId";
        public const string EVENT_RAYCAST_UNIT_WITH_ID = "StoryController.EventRaycastUnitWithId";

        /// <summary>
        /// Query events whose payload is a callback. The handler calls it with the current story,
        /// which may be null, or with this controller.
        /// </summary>
        public const string EVENT_GET_CURRENT_STORY = "StoryController.EventGetCurrentStory";
        public const string EVENT_GET_STORY_CONTROLLER = "StoryController.EventGetStoryController";

        /// <summary>
        /// Payload is a story id, a map name and a bool callback; answered by CheckCurrentStory.
        /// </summary>
        public const string EVENT_CHECK_CURRENT_STORY = "StoryController.EventCheckCurrentStory";

        public const string EVENT_SET_AIMING_STATE = "StoryController.EventSetAimingState";

        public const string EVENT_MOVE = "StoryController.EventMove";

        /// <summary>
        /// Progress value that marks a story as finished. GetCurrentStoryItem then finds nothing,
        /// as long as a story has no more than this many items.
        /// </summary>
        public const int FINISH_STORY_INDEX = 1000;

        public StoryController()
        {
        }

        /// <summary>
        /// Pairs each item type with the name of the StoryItem field that holds its content. The
        /// names match the fields that GetContent returns.
        /// </summary>
        public static readonly Dictionary<StoryItemTypeE, string> PropertyNames = new Dictionary<StoryItemTypeE, string>
        {
            {StoryItemTypeE.Dialog, "StoryItemDialog"},
            {StoryItemTypeE.ShowPrefab, "StoryItemPrefab"},
            {StoryItemTypeE.HighlightButton, "StoryItemHighlightButton"},
            {StoryItemTypeE.HighlightUnit, "StoryItemHighlightUnit"},
            {StoryItemTypeE.ModifyBlackboard, "StoryItemModifyBlackboard"},
            {StoryItemTypeE.ToggleObjects, "StoryItemToggleObjects"},
            {StoryItemTypeE.ToggleObjectsById, "StoryItemToggleObjectsById"},
            {StoryItemTypeE.MarkInterfaceAsUnlocked, "StoryItemMarkInterfaceAsUnlocked"},
            {StoryItemTypeE.MoveByMap, "StoryItemMoveByMap"},
            {StoryItemTypeE.Idle, "StoryItemIdle"},
            {StoryItemTypeE.UnlockMissions, "StoryItemUnlockMissions"},
            {StoryItemTypeE.ShowLockedInterface, "StoryItemShowLockedInterface"},
            {StoryItemTypeE.LockInterface, "StoryItemLockInterface"},
            {StoryItemTypeE.LockMissions, "StoryItemLockMissions"},
            {StoryItemTypeE.PushIncomingDialog, "StoryItemPushIncomingDialod"},
            {StoryItemTypeE.HighlightElement, "StoryItemHighlightElement"},
            {StoryItemTypeE.ControlAiming, "ControlAiming"},
        };

        /// <summary>
        /// The stories this controller can run; each is looked up by Identifier.
        /// </summary>
        [SerializeField]
        private List<Story> _stories;

        /// <summary>
        /// Released in OnDestroy. The tech subscription is replaced each time
        /// SubscribeForTechLearning finds a technology, and the screen subscription lives only
        /// while a dialog waits for a blocking screen to close.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private CompositeDisposable _techSubscriptions;
        private CompositeDisposable _newLevelScreenSubscriptions;
        /// <summary>
        /// Finish conditions whose delayed completion is already scheduled, so repeated events
        /// during FinishDelay cause only one advance.
        /// </summary>
        private readonly HashSet<UI.Screens.Story.InterfaceMap.FinishConditionE> _conditionsInProgress = new HashSet<UI.Screens.Story.InterfaceMap.FinishConditionE>();
        /// <summary>
        /// Screens that hold back a Dialog item until a screen closes and none of them remains
        /// open.
        /// </summary>
        private readonly ScreenType[] _screensToWait = new[] { ScreenType.NewLevelScreen, ScreenType.TechnologyReady, ScreenType.TechnologyInfo, ScreenType.Helicopters };

        private Story _currentStory;

        private ServerSide.UserInfo _userInfo;
        /// <summary>
        /// Fetched lazily on first use and then cached.
        /// </summary>
        private ServerSide.UserInfo UserInfo
        {
            get { return _userInfo ?? (_userInfo = UserInfo.GetUserInfo()); }
        }
        /// <summary>
        /// The map of the running MoveByMap item, and the map entry whose overlay is currently
        /// shown for the present screen and scene. Both are null when no map is active.
        /// </summary>
        private UI.Screens.Story.InterfaceMap _currentInterfaceMap;
        private StoryItem _currentMapStoryItem;
        /// <summary>
        /// Static so it can be read without a controller reference; set only by
        /// ProcessControlAiming.
        /// </summary>
        public static bool IsAimingDisabled { get; private set; }

        /// <summary>
        /// Overlay screens opened by story items. Screen events for these are ignored so that
        /// opening an overlay does not re-evaluate the map, and GetScreenType looks past them.
        /// </summary>
        public static readonly List<ScreenType> StoryScreens = new List<ScreenType>
        {
            ScreenType.Dialog,
            ScreenType.TutorialPrefabWrapper,
            ScreenType.TutorialHighlightButtonWrapper,
            ScreenType.TutorialHighlightUnitWrapper,
            ScreenType.TutorialHighlightElementWrapper,
        };

        private Storage _storage;

        /// <summary>
        /// Tracks the player's movement between map points for CheckStartCondition. The point ids
        /// are updated only when a movement starts.
        /// </summary>
        private bool _isRunning;
        private int _nextPointId;
        private int _currentPointId;

        /// <summary>
        /// The item most recently started by RunNextStoryItem. Rollback closes its overlay before
        /// the next one runs.
        /// </summary>
        private StoryItem _currentStoryItem;

        /// <summary>
        /// Set when the current item scheduled a delayed advance, so resuming from pause does not
        /// run that item a second time.
        /// </summary>
        private StoryItem _scheduledProgressItem;

        /// <summary>
        /// The last consumable reported by Aim.consumableAiming; map items use it in Fit.
        /// </summary>
        private ConsumableType _lastConsumableType;

        private Dictionary<StoryItemTypeE, Action<StoryItem>> _storyItemHandlers;

        /// <summary>
        /// The latest HUD state, handed to the highlight-button overlay.
        /// </summary>
        private HudStateData _hudStateData;

        private TriggeredResetTutorialAction _triggeredResetTutorialAction;

        /// <summary>
        /// Builds the dispatch table for ProcessStoryItem, with one handler for each of the 17
        /// StoryItemTypeE values, and subscribes to every driving event. All subscriptions go into
        /// _subscriptions so OnDestroy can release them together.
        /// </summary>
        private void Awake()
        {
            _triggeredResetTutorialAction = new TriggeredResetTutorialAction(this);

            _storyItemHandlers = new Dictionary<StoryItemTypeE, Action<StoryItem>>
            {
                { StoryItemTypeE.Dialog, ProcessDialogItem },
                { StoryItemTypeE.ShowPrefab, ProcessShowPrefabItem },
                { StoryItemTypeE.HighlightButton, ProcessHighlightButtonItem },
                { StoryItemTypeE.HighlightUnit, ProcessHighlightUnitItem },
                { StoryItemTypeE.ModifyBlackboard, ProcessModifyBlackboardItem },
                { StoryItemTypeE.ToggleObjects, ProcessToggleObjectsItem },
                { StoryItemTypeE.ToggleObjectsById, ProcessToggleObjectsByIdItem },
                { StoryItemTypeE.MarkInterfaceAsUnlocked, ProcessMarkInterfaceAsUnlockedItem },
                { StoryItemTypeE.MoveByMap, ProcessMoveByMapItem },
                { StoryItemTypeE.Idle, ProcessIdleItem },
                { StoryItemTypeE.UnlockMissions, ProcessUnlockMissionsItem },
                { StoryItemTypeE.ShowLockedInterface, ProcessShowLockedInterfaceItem },
                { StoryItemTypeE.LockInterface, ProcessLockInterfaceItem },
                { StoryItemTypeE.LockMissions, ProcessLockMissionsItem },
                { StoryItemTypeE.PushIncomingDialog, ProcessPushIncomingDialogItem },
                { StoryItemTypeE.HighlightElement, ProcessHighlightElementItem },
                { StoryItemTypeE.ControlAiming, ProcessControlAiming },
            };

            _subscriptions = new CompositeDisposable();
            // Outside control: start a story by id, advance the running one, or re-run map
            // detection.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<string>(EVENT_STORY_START, OnStoryStart));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<string>(EVENT_STORY_PROGRESS, OnStoryProgress));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_REFRESH_INTERFACE_MAP, OnEventRefreshInterfaceMap));

            // Screen and scene changes re-evaluate which map entry fits the screen now showing.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool>("UIManager.openScreen", OnOpenScreen));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool, object>("UIManager.openScreenWithContext", OnScreenWithContext));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventGoToScreenWithType", OnReturnToScreen));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("UIManager.back", OnBack));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<BottomConroller.BaseSceneType, BottomConroller.BaseSceneType>("BottomConroller.BaseSceneLoaded", OnBaseScreenChanged));

            // Gameplay events that can satisfy map finish conditions through OnEventFinish.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("Unit.EventThrowGrenade", OnEventThrowGrenade));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<int, Unit>("Unit.EventStunStateChange", OnStunStateChange));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("Unit.EventLaunchMissile", OnEventLaunchMissile));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Grenade>("Grenade.unspawnObject", OnEventUnspawnGrenade));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<MoveData.Direction, int>("PlayerController.moveButtonStateChange", OnMoveButtonStateChange));

            _subscriptions.Add(CommandsStreams.Main.Subscribe("FightPrepareScreen.EventOnBeforeFight", OnEventBeforeFight));

            _subscriptions.Add(CommandsStreams.Main.Subscribe("UserInfo.TasksUpdated", OnTasksUpdated));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_BREAK_STORY, OnEventBreakStory));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_PAUSE_STORY, OnEventPauseStory));
            // Only arms the reset; OnMissionBreak runs when the trigger executes in OnDestroy.
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_BREAK_MISSION, _triggeredResetTutorialAction.Set));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("WeaponProductionScreen.EventProductionComplete", OnBattleItemProductionFinish));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("WeaponProductionScreen.EventProductionStart", OnEventProductionStart));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool, ConsumableType>("Aim.consumableAiming", OnConsumableAiming));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<string>(EVENT_CLICK_UNIT_WITH_ID, OnEventClickUnitWithId));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<string>(EVENT_RAYCAST_UNIT_WITH_ID, OnEventRaycastUnitWithId));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Story>>(EVENT_GET_CURRENT_STORY, OnEventGetCurrentStory));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<StoryController>>(EVENT_GET_STORY_CONTROLLER, OnGetStoryController));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("TechnologyInfoScreen.EventTechLearningStart", OnTechLearningStart));

            _subscriptions.Add(CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", OnGlobeVisible));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("GlobeUIController.globeHidden", OnGlobeHidden));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SendDrone", OnSendDrone));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ServerData.GlobePoints, Transform>("GlobePoint.selectPoint", OnSelectGlobePoint));

            _subscriptions.Add(CommandsStreams.Main.Subscribe<string, string, Action<bool>>(EVENT_CHECK_CURRENT_STORY, CheckCurrentStory));

            // Movement comes from the server stream and only the player's unit is tracked.
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.StartMovement", OnStartMovement));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.EndMovement", OnStopMovement));

            // Opening a local game and the continue event both resume a saved story.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ServerData.ILocalGame, GameMode>("Connector.localGameOpen", (a, b) => ContinueUnfinishedStory()));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_CONTINUE_UNFINSHED_STORY, ContinueUnfinishedStory));


            _subscriptions.Add(CommandsStreams.Main.Subscribe<ShootData>("Connector.shoot", OnShoot));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChnge));

            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_MOVE, OnMove));
        }

        /// <summary>
        /// Any reset armed by a mission break or a lost game runs here, after the event
        /// subscriptions are released and before the trigger drops its reference to this
        /// controller.
        /// </summary>
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _techSubscriptions);
            Utils.DisposeAndSetNull(ref _newLevelScreenSubscriptions);
            _triggeredResetTutorialAction.Execute();
            Utils.DisposeAndSetNull(ref _triggeredResetTutorialAction);
        }

        /// <summary>
        /// Sets the static flag and advances on its own after Delay.
        /// </summary>
        private void ProcessControlAiming(StoryItem item)
        {
            Log(" - set aiming enabled: " + item.ControlAiming.SetEnabled);
            IsAimingDisabled = !item.ControlAiming.SetEnabled;
            RunNextStoryItemWithDelay(item.ControlAiming.Delay);
        }

        private void OnGetStoryController(Action<StoryController> action)
        {
            action(this);
        }

        /// <summary>
        /// The callback gets true only when the given story is running, its current item is
        /// MoveByMap, and that item's map has the Unity object name mapID. A null callback ends the
        /// call with no reply.
        /// </summary>
        private void CheckCurrentStory(string storyID, string mapID, Action<bool> callback)
        {
            if (callback == null) { return; }
            var result = _currentStory != null && _currentStory.Identifier == storyID && _currentStoryItem != null && _currentStoryItem.StoryItemType == StoryItemTypeE.MoveByMap && _currentStoryItem.StoryItemMoveByMap != null && _currentStoryItem.StoryItemMoveByMap.Map != null && _currentStoryItem.StoryItemMoveByMap.Map.name == mapID;
            callback(result);
        }

        /// <summary>
        /// Only the first CompleteTaskWithId condition counts. Its Value is parsed as a task id,
        /// and the map closes and the story advances once that task exists and is completed.
        /// </summary>
        private void OnTasksUpdated()
        {
            if (_currentInterfaceMap == null) { return; }

            var finishCondition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.CompleteTaskWithId);
            if (finishCondition == null || !finishCondition.Value.IsNonEmpty()) { return; }
            var id = Utils.StringToInt(finishCondition.Value);
            var taskInfo = UserInfo.Tasks.TaskInfos.Find(task => task.Id == id);
            if (taskInfo == null || !taskInfo.IsCompleted) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// Stores the consumable before re-evaluating, since map items take it into account when
        /// checking a fit.
        /// </summary>
        private void OnConsumableAiming(bool isConsumableAiming, ConsumableType consumableType)
        {
            _lastConsumableType = consumableType;
            StartCoroutine(Utils.CreateEnumerator(ProcessCurrentInterfaceMap));
        }

        /// <summary>
        /// Static entry point that raises the event handled by ContinueUnfinishedStory.
        /// </summary>
        public static void ContinueStory()
        {
            CommandsStreams.Main.OnNext(EVENT_CONTINUE_UNFINSHED_STORY);
        }

        /// <summary>
        /// Breaking first clears _currentStory, so the continue step that follows resumes from
        /// saved progress instead of returning early.
        /// </summary>
        public static void HardReset()
        {
            StoryController.BreakStories();
            StoryController.ContinueStory();
        }

        private void ContinueUnfinishedStory()
        {
            StartCoroutine(DelayedContinueUnfinishedStory());
        }

        public static void Log(string message)
        {
            Debug.Log("<color=yellow>" + message + "</color>");
        }

        /// <summary>
        /// Waits one frame before reading saved progress, then resumes at most one unfinished
        /// story.
        /// </summary>
        private System.Collections.IEnumerator DelayedContinueUnfinishedStory()
        {
            yield return null;

            SubscribeForTechLearning();

            // A running story is never replaced by a resumed one.
            if (_currentStory != null) { yield break; }

            LoadStoryProgress();

            foreach (var tutorial in UserInfo.Tutorials)
            {
                var identifier = tutorial.Key;
                var value = tutorial.Value;

                // Finished stories and ids with no matching story are skipped; the first other
                // entry ends the loop on every path below.
                if (value == FINISH_STORY_INDEX) { continue; }

                var story = _stories.Find(item => { return item.Identifier == identifier; });

                if (story == null) { continue; }

                // A resettable story loses its progress and nothing is resumed in this pass.
                if (story.ResetIfUnfinished)
                {
                    UserInfo.Tutorials.Remove(story.Identifier);
                    Log("Reset story {0}".F(identifier));
                    break;
                }

                _currentStory = story;

                // Steps back one so RunNextStoryItem re-runs the interrupted item. A saved 3
                // becomes 2, item 2 runs again and 3 is stored back. A saved 0 becomes -1, finds
                // no item, and the story finishes.
                UserInfo.Tutorials.SetValueAlways(story.Identifier, value - 1);

                var storyItem = GetCurrentStoryItem();

                if (storyItem == null)
                {
                    FinishCurrentStory();
                    break;
                }

                // A resumed final map whose task is already completed finishes the story, since no
                // later event would advance it.
                if (storyItem.StoryItemType == StoryItemTypeE.MoveByMap && storyItem.StoryItemMoveByMap.Map != null)
                {
                    var finishCondition = storyItem.StoryItemMoveByMap.Map.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.CompleteTaskWithId && UserInfo.Tasks.IsCompleted(item.Value.StringToInt()));
                    if (finishCondition != null && _currentStory.StoryItems.Last() == storyItem)
                    {
                        FinishCurrentStory();
                        break;
                    }
                }

                Log("Continue story {0} from item {1}".F(identifier, value - 1));

                RunNextStoryItem();

                // Re-raises task and production updates after the item restarts, so a map
                // condition met while the game was closed is seen at once.
                CommandsStreams.Main.OnNext("UserInfo.TasksUpdated");

                CheckConsumableProductionFinish();

                break;
            }
        }

        /// <summary>
        /// Only closes the map and its overlay. The next EVENT_STORY_PROGRESS then finds no map and
        /// runs the next item.
        /// </summary>
        private void OnEventClickUnitWithId(string unitIdentifier)
        {
            if (_currentInterfaceMap == null) { return; }
            var finishCondition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.ClickUnitWithId);
            if (finishCondition == null || finishCondition.Value != unitIdentifier) { return; }

            DeactivateInterfaceMap();
        }

        /// <summary>
        /// Same check as the click handler, but also advances.
        /// </summary>
        private void OnEventRaycastUnitWithId(string unitIdentifier)
        {
            if (_currentInterfaceMap == null) { return; }
            var finishCondition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.ClickUnitWithId);
            if (finishCondition == null || finishCondition.Value != unitIdentifier) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// Advances when the map has any FightStart condition; no value is compared.
        /// </summary>
        private void OnEventBeforeFight()
        {
            if (_currentInterfaceMap == null) { return; }

            if (_currentInterfaceMap.FinishConditions.All(item => item.Condition != InterfaceMap.FinishConditionE.FightStart)) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// With tutorial saving disabled from the console, local progress is cleared each time so
        /// every story can start again.
        /// </summary>
        private void LoadStoryProgress()
        {
            if (UserInfo != null && ConsoleManager.DisableTutorialSaving)
            {
                UserInfo.Tutorials.Clear();
            }
        }

        /// <summary>
        /// Ignored while a story is running; a story that is running can still be replaced when the
        /// start event is raised directly.
        /// </summary>
        public void StartStory(string identifier)
        {
            if (_currentStory != null) { return; }

            LoadStoryProgress();

            CommandsStreams.Main.OnNext(EVENT_STORY_START, identifier);
        }

        /// <summary>
        /// An empty identifier advances whichever story is running; a non-empty one is ignored
        /// unless it names the running story.
        /// </summary>
        public void StoryProgress(string identifier = "")
        {
            CommandsStreams.Main.OnNext(EVENT_STORY_PROGRESS, identifier);
        }

        /// <summary>
        /// Records the target and origin points so start conditions can treat a moving player as
        /// already at the next point.
        /// </summary>
        private void OnStartMovement(Unit unit, MovementContext context)
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit == null || playerUnit.Id != unit.Id) { return; }
            _isRunning = true;
            _nextPointId = context.NextSlot.Point.Id;
            _currentPointId = context.CurrentSlot.Point.Id;
        }

        /// <summary>
        /// Only the running flag is cleared; the point ids keep their last values.
        /// </summary>
        private void OnStopMovement(Unit unit, MovementContext context)
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit == null || playerUnit.Id != unit.Id) { return; }
            _isRunning = false;        
        }

        private void OnMoveButtonStateChange(MoveData.Direction direction, int value)
        {
        }

        private void OnMove()
        {
            OnEventFinish(InterfaceMap.FinishConditionE.PlayerMove);
        }

        private void OnEventUnspawnGrenade(Grenade grenade)
        {            
            OnEventFinish(InterfaceMap.FinishConditionE.GrenadeExplosion);
        }

        private void OnEventThrowGrenade()
        {
            OnEventFinish(InterfaceMap.FinishConditionE.ThrowGrenade);
        }

        private void OnShoot(ShootData data)
        {
            if (data.Type == WeaponKinds.sniper_rifle)
            {
                OnEventFinish(InterfaceMap.FinishConditionE.SniperShot);
            }
        }

        private void OnEventLaunchMissile()
        {
            OnEventFinish(InterfaceMap.FinishConditionE.LaunchMissile);
        }

        private void OnStunStateChange(int state, Unit unit)
        {
            if (state == 0 && unit.IsPlayer)
            {
                OnEventFinish(InterfaceMap.FinishConditionE.StunFinish);
            }
        }

        /// <summary>
        /// Completes the map after the condition's FinishDelay if the active map lists this
        /// condition. The delay runs in a coroutine, and the map is looked up again when it ends.
        /// </summary>
        private void OnEventFinish(InterfaceMap.FinishConditionE finishCondition)
        {
            if (_currentInterfaceMap == null) { return; }

            var condition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == finishCondition);
            if (condition == null) { return; }

            // Repeated events within the delay, such as two quick grenade throws, schedule only
            // one advance.
            if (_conditionsInProgress.Contains(finishCondition)) { return; }
            _conditionsInProgress.Add(finishCondition);

            StartCoroutine(Utils.CreateDelayedEnumerator(() =>
            {
                _conditionsInProgress.Remove(finishCondition);
                DeactivateInterfaceMap();
                RunNextStoryItemWithDelay();
            }, condition.FinishDelay));
        }

        private Storage GetStorage()
        {
            return _storage ?? (_storage = Storage.GetStorage());
        }

        /// <summary>
        /// Re-subscribes first so the tech now learning can report its finish to
        /// OnTechLearningFinish.
        /// </summary>
        private void OnTechLearningStart(int techId)
        {
            SubscribeForTechLearning();
            
            if (_currentInterfaceMap == null) { return; }
            var techIdString = techId.ToString();

            var conditions = _currentInterfaceMap.FinishConditions;
            var valid = false;
            foreach (var condition in conditions)
            {
                if (condition.Condition == InterfaceMap.FinishConditionE.TechLearningStart)
                {
                    // An empty Value accepts any technology; otherwise it must equal the id as
                    // text, for example "12" for techId 12.
                    if (string.IsNullOrEmpty(condition.Value) || condition.Value == techIdString)
                    {
                        valid = true;
                        break;
                    }
                }
            }

            if (!valid) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// Watches the first technology that is learning or ready to receive, replacing any earlier
        /// watch. With no such technology, the earlier watch stays.
        /// </summary>
        private void SubscribeForTechLearning()
        {
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo == null) { return; }

            var technology = userInfo.Technologies.Find(
                userTech => userTech.State.CurrentValue == UserInfo.Technology.StateE.Learning ||
                    userTech.State.CurrentValue == UserInfo.Technology.StateE.ReadyForReceive);
            if (technology == null) { return; }

            Utils.DisposeAndSetNull(ref _techSubscriptions);
            _techSubscriptions = new CompositeDisposable();
            _techSubscriptions.Add(technology.State.Subscribe(OnTechLearningFinish));
        }

        /// <summary>
        /// Advances when the watched technology becomes Learned while the map has a
        /// TechLearningFinish condition.
        /// </summary>
        private void OnTechLearningFinish(UserInfo.Technology.StateE state)
        {
            if (state != UserInfo.Technology.StateE.Learned) { return; }

            if (_currentInterfaceMap == null) { return; }
            if (_currentInterfaceMap.FinishConditions.All(item => item.Condition != InterfaceMap.FinishConditionE.TechLearningFinish)) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// For a battle item, advances at once and schedules OnBattleItemProductionFinish for the
        /// moment production ends, so a later map step waiting on ConsumableProductionFinish can
        /// complete.
        /// </summary>
        private void OnEventProductionStart(int itemId)
        {
            if (_currentInterfaceMap == null) { return; }

            if (_currentInterfaceMap.FinishConditions.All(item => item.Condition != InterfaceMap.FinishConditionE.ConsumableProduction)) { return; }

            if (GetStorage().Items[itemId].IsBattleItem())
            {
                DeactivateInterfaceMap();
                RunNextStoryItemWithDelay();

                // Finish time is the current game time plus the item's produce time. Starting a
                // 90-second item at time 100 schedules the call for 190.
                var finishTime = GameTime.Time + (float)GetStorage().Items[itemId].ProduceTime.TotalSeconds;
                var scheduledAction = ScheduledActionFactory.CreateActionAtTime(
                    () => OnBattleItemProductionFinish(itemId),
                    finishTime);
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
            }
        }

        /// <summary>
        /// Advances only if the active map has a ConsumableProductionFinish condition and the item
        /// is a battle item.
        /// </summary>
        private void OnBattleItemProductionFinish(int itemId)
        {
            if (_currentInterfaceMap == null) { return; }

            if (_currentInterfaceMap.FinishConditions.All(item => item.Condition != InterfaceMap.FinishConditionE.ConsumableProductionFinish)) { return; }

            if (GetStorage().Items[itemId].IsBattleItem())
            {
                DeactivateInterfaceMap();
                RunNextStoryItemWithDelay();
            }
        }

        /// <summary>
        /// Replays a finish for every item already produced, so a map that waits for production can
        /// complete after a resume.
        /// </summary>
        private void CheckConsumableProductionFinish()
        {
            foreach (var producedItem in UserInfo.ProductionInfo.ProducedItems)
            {
                OnBattleItemProductionFinish(producedItem.ItemId);
            }
        }

        private void OnEventRefreshInterfaceMap()
        {
            ProcessCurrentInterfaceMap();
        }

        private void OnBaseScreenChanged(BottomConroller.BaseSceneType prevBaseSceneType, BottomConroller.BaseSceneType baseSceneType)
        {
            ProcessCurrentInterfaceMap();
        }

        /// <summary>
        /// Skipped when the screen reported by GetScreenType is itself a story overlay.
        /// </summary>
        private void OnBack()
        {
            if (StoryScreens.Contains(GetScreenType())) { return; }

            ProcessCurrentInterfaceMap();
        }

        private void OnReturnToScreen(ScreenType screenType)
        {
            if (StoryScreens.Contains(screenType)) { return; }

            ProcessCurrentInterfaceMap();
        }

        /// <summary>
        /// Both open-screen paths re-evaluate from a coroutine rather than inside the event.
        /// </summary>
        private void OnScreenWithContext(ScreenType screenType, bool shouldHidePrevScreen, object context)
        {
            if (StoryScreens.Contains(screenType)) { return; }

            StartCoroutine(Utils.CreateEnumerator(ProcessCurrentInterfaceMap));
        }

        private void OnOpenScreen(ScreenType screenType, bool b)
        {
            if (StoryScreens.Contains(screenType)) { return; }

            StartCoroutine(Utils.CreateEnumerator(ProcessCurrentInterfaceMap));
        }

        /// <summary>
        /// Picks the map entry that fits the present screen and scene. If it has the same content
        /// object as the shown entry, the item runs again without a rollback. Otherwise the old
        /// overlay closes and the new entry, if any, runs.
        /// </summary>
        private void ProcessCurrentInterfaceMap()
        {
            if (_currentInterfaceMap == null) { return; }

            var newStoryItem = DetectCurrentMapStoryItem();

            if (_currentMapStoryItem != null)
            {
                // Same content reference means the same configured step, so its overlay is
                // refreshed rather than closed and reopened.
                if (newStoryItem != null && newStoryItem.GetContent() == _currentMapStoryItem.GetContent())
                {
                    _currentMapStoryItem = newStoryItem;
                    ProcessStoryItem(_currentMapStoryItem);
                    return;
                }

                Rollback(_currentMapStoryItem);
                _currentMapStoryItem = null;
            }

            _currentMapStoryItem = newStoryItem;

            if (_currentMapStoryItem == null) { return; }

            ProcessStoryItem(_currentMapStoryItem);
        }

        /// <summary>
        /// The first MapItems entry that fits wins, so order in the map sets priority; null means
        /// no overlay for this screen.
        /// </summary>
        private StoryItem DetectCurrentMapStoryItem()
        {
            var screenType = GetScreenType();
            var sceneType = GetSceneType();

            foreach (var item in _currentInterfaceMap.MapItems)
            {
                var fit = item.Fit(screenType, sceneType, _lastConsumableType);
                if (fit) { return item.StoryItem; }
            }

            return null;
        }

        /// <summary>
        /// Asks UIManager for the open screens through a callback. The top screen is used, or the
        /// one beneath it when the top is a story overlay. If no reply comes before OnNext returns,
        /// or the list is empty, the result stays DronesInfo.
        /// </summary>
        private static ScreenType GetScreenType()
        {
            var openedScreenType = ScreenType.DronesInfo;
            CommandsStreams.Main.OnNext<Action<List<ScreenType>>>("UIManager.getOpenedScreens", openedScreens =>
            {
                if (openedScreens.Count == 0) { return; }
                openedScreenType = openedScreens.Last();
                if (StoryScreens.Contains(openedScreenType) && openedScreens.Count >= 2)
                {
                    openedScreenType = openedScreens.ElementAt(openedScreens.Count - 2);
                }
            });
            return openedScreenType;
        }

        /// <summary>
        /// Stays None unless the callback runs before OnNext returns.
        /// </summary>
        private static BottomConroller.BaseSceneType GetSceneType()
        {
            var sceneType = BottomConroller.BaseSceneType.None;
            CommandsStreams.Main.OnNext<Action<BottomConroller.BaseSceneType>>("BottomConroller.EventGetSceneType", item =>
            {
                sceneType = item;
            });
            return sceneType;
        }

        /// <summary>
        /// Advances the running story unless an active map still holds it.
        /// </summary>
        private void OnStoryProgress(string identifier = "")
        {
            if (_currentStory == null) { return; }
            // A stale scheduled progress for a story that has since changed is dropped here.
            if (identifier.IsNonEmpty() && _currentStory.Identifier != identifier) { return; }

            if (_currentInterfaceMap != null)
            {
                // A map whose conditions are all None is closed and the story moves on. A map with
                // real conditions, or with none at all, only re-evaluates and keeps the story on
                // this item.
                if (_currentInterfaceMap.FinishConditions.Count > 0)
                {
                    if (_currentInterfaceMap.FinishConditions.All(item => item.Condition == InterfaceMap.FinishConditionE.None))
                    {
                        DeactivateInterfaceMap();
                    }
                    else
                    {
                        ProcessCurrentInterfaceMap();
                        return;
                    }
                }
                else
                {
                    ProcessCurrentInterfaceMap();
                    return;
                }
            }

            // Running out of items finishes the story, and it is cleared before FinishStory so
            // handlers of the finish event see no current story.
            if (!RunNextStoryItem())
            {
                var story = _currentStory;
                _currentStory = null;
                _currentStoryItem = null;
                FinishStory(story);
            }
        }

        /// <summary>
        /// Also re-raises task and production updates so newly reached map conditions are checked.
        /// </summary>
        private void FinishCurrentStory()
        {
            var story = _currentStory;
            _currentStory = null;
            _currentStoryItem = null;
            FinishStory(story);

            CommandsStreams.Main.OnNext("UserInfo.TasksUpdated");
            CheckConsumableProductionFinish();
        }

        /// <summary>
        /// Stores FINISH_STORY_INDEX, so OnStoryStart's key check keeps the story from starting
        /// again, and announces the finish.
        /// </summary>
        private void FinishStory(Story story)
        {
            Log("Finish story: " + story.Identifier);

            SetStoryProgress(story, FINISH_STORY_INDEX);
            CommandsStreams.Main.OnNext(EVENT_STORY_FINISH, story.Identifier);
        }

        /// <summary>
        /// Static entry point for OnEventBreakStory.
        /// </summary>
        public static void BreakStories()
        {
            CommandsStreams.Main.OnNext(EVENT_BREAK_STORY);
        }

        private void OnEventPauseStory(bool isPaused)
        {
            // Pausing closes overlays and drops the active map. Resuming re-runs the current item
            // unless it has already scheduled its progress, and a MoveByMap item re-activates its
            // map that way.
            if (isPaused) { RollbackAll(); }
            else if (_currentStoryItem != null && _currentStoryItem != _scheduledProgressItem) { ProcessStoryItem(_currentStoryItem); }
        }

        /// <summary>
        /// Closes everything shown and forgets the story, but saved progress stays, so
        /// ContinueStory can resume it.
        /// </summary>
        private void OnEventBreakStory()
        {
            RollbackAll();

            _currentStory = null;
            _currentMapStoryItem = null;
            _currentInterfaceMap = null;
            _currentStoryItem = null;
        }

        /// <summary>
        /// Closes the item overlay, the map overlay and the map, in that order.
        /// </summary>
        private void RollbackAll()
        {
            if (_currentStoryItem != null) { Rollback(_currentStoryItem); }
            if (_currentMapStoryItem != null) { Rollback(_currentMapStoryItem); }
            if (_currentInterfaceMap != null) { DeactivateInterfaceMap(); }
        }

        /// <summary>
        /// Starts a story only if it has no saved progress at all and all its start conditions
        /// hold. Requesting the story that is already running does nothing.
        /// </summary>
        private void OnStoryStart(string identifier)
        {
            LoadStoryProgress();

            if (UserInfo.Tutorials.ContainsKey(identifier)) { return; }

            var story = _stories.Find(item => item.Identifier == identifier && item.StartConditions.All(CheckStartCondition));
            if (story == null || (_currentStory != null && _currentStory.Identifier == story.Identifier)) { return; }

            // A running story is finished and marked done before the new one may start.
            if (_currentStory != null)
            {
                DeactivateInterfaceMap();

                var lastStory = _currentStory;
                _currentStory = null;
                if (_currentStoryItem != null) { Rollback(_currentStoryItem); }
                _currentStoryItem = null;
                FinishStory(lastStory);

                // The new story starts only when the story just replaced has SaveOnFinishMission
                // set.
                if (!lastStory.FightSettings.SaveOnFinishMission) { return; }
            }

            Log("Start story: " + identifier);

            _currentStory = story;

            RunNextStoryItem();
        }

        /// <summary>
        /// Needs a player unit. While the player moves, the target point counts as its position.
        /// The left and right checks also pass when the point where the last movement started has
        /// no neighbour that way.
        /// </summary>
        private bool CheckStartCondition(StartConditionE condition)
        {
            var playerUnit = Unit.GetPlayerUnit();
            var playerPointId = _isRunning ? _nextPointId : playerUnit.PointId;

            switch (condition)
            {
                case StartConditionE.PlayerIsStanding: return playerUnit.CurrentPose == Pose.Stand;
                case StartConditionE.PlayerAtLastLeftPoint: return MapPoint.GetPoint(playerPointId).GetLeftPoint() == null || MapPoint.GetPoint(_currentPointId).GetLeftPoint() == null;
                case StartConditionE.PlayerAtLastRightPoint: return MapPoint.GetPoint(playerPointId).GetRightPoint() == null || MapPoint.GetPoint(_currentPointId).GetRightPoint() == null;
            }

            return true;
        }

        /// <summary>
        /// Runs the item at the saved index and stores index + 1, so a story at 0 runs item 0 and
        /// saves 1. Returns false when no item is left, leaving the current item untouched.
        /// </summary>
        private bool RunNextStoryItem()
        {
            var storyItem = GetCurrentStoryItem();
            if (storyItem == null) { return false; }

            // The previous overlay closes before the new item opens its own.
            if (_currentStoryItem != null) { Rollback(_currentStoryItem); }

            _currentStoryItem = storyItem;
            _scheduledProgressItem = null;

            // Progress is raised before the handler runs, because handlers may advance again
            // straight away and read this value.
            var value = UserInfo.Tutorials.GetValueAlways(_currentStory.Identifier, 0) + 1;

            SetStoryProgress(_currentStory, value);

            ProcessStoryItem(storyItem);

            return true;
        }

        /// <summary>
        /// Reads the saved index for the current story, which must not be null. A missing key gives
        /// 0, and an index past the end, including FINISH_STORY_INDEX, gives null.
        /// </summary>
        private StoryItem GetCurrentStoryItem()
        {
            var value = UserInfo.Tutorials.GetValueAlways(_currentStory.Identifier, 0);
            var storyItem = _currentStory.StoryItems.ElementAtOrDefault(value);
            return storyItem;
        }

        /// <summary>
        /// Public so other code can open the same overlay; the latest HUD state travels in the
        /// context.
        /// </summary>
        public void HighlightButton(StoryItemHighlightButton info)
        {
            UIManager.OpenScreen(ScreenType.TutorialHighlightButtonWrapper, Utils.WrapToContext(new object[] { info, info.PhraseCode, _hudStateData }));
        }

        /// <summary>
        /// Does nothing while the console flag to skip tutorials is set, so the story stays on this
        /// item.
        /// </summary>
        private void ProcessStoryItem(StoryItem storyItem)
        {
            if (ConsoleManager.IsTutorialSkiped) { return; }

            var handler = _storyItemHandlers.ContainsKey(storyItem.StoryItemType) ? _storyItemHandlers[storyItem.StoryItemType] : null;
            if (handler == null) { throw new ArgumentOutOfRangeException(); }
            handler(storyItem);
        }

        /// <summary>
        /// If a blocking screen is open, waits for the next screen to close and checks again, so
        /// with two blocking screens the dialog waits for both. Dialogs never advance on their own.
        /// </summary>
        private void ProcessDialogItem(StoryItem storyItem)
        {
            CommandsStreams.Main.OnNext<Action<List<ScreenType>>>("UIManager.getOpenedScreens", openedScreens =>
            {
                if (ShouldWaitForScreen(openedScreens))
                {
                    Utils.DisposeAndSetNull(ref _newLevelScreenSubscriptions);
                    _newLevelScreenSubscriptions = new CompositeDisposable();
                    _newLevelScreenSubscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", screenType =>
                    {
                        Utils.DisposeAndSetNull(ref _newLevelScreenSubscriptions);
                        ProcessDialogItem(storyItem);
                    }));
                }
                else
                {
                    ShowDialog(storyItem);
                }
            });
        }

        private bool ShouldWaitForScreen(List<ScreenType> openedScreens)
        {
            return openedScreens.Any(s => _screensToWait.Contains(s));
        }

        /// <summary>
        /// Uses FlowScreen instead of OpenScreen; the dialog content itself is also passed to the
        /// screen.
        /// </summary>
        private static void ShowDialog(StoryItem storyItem)
        {
            var dialogCode = storyItem.StoryItemDialog.DialogCode;
            var dialog = Storage.GetStorage().Dialogs.Values.ToList().Find(item => item.Code == dialogCode);

            Log(" - start dialog: " + dialogCode);
            UIManager.FlowScreen(ScreenType.Dialog, Utils.WrapToContext(new object[] { dialog, storyItem.StoryItemDialog }));
        }

        /// <summary>
        /// Queues the dialog for the user, then advances unless the storage entry for that dialog
        /// has BlockTutorial set.
        /// </summary>
        private void ProcessPushIncomingDialogItem(StoryItem item)
        {
            var content = item.StoryItemPushIncomingDialod;
            if (content.IncomingDialogId <= 0)
            {
                return;
            }
            Log(" - push incoming dialog " + content.IncomingDialogId);
            UserInfo.EnqueueDialog(content.IncomingDialogId);

            var dialog = GetStorage().IncomingDialogs[content.IncomingDialogId];
            if (!dialog.BlockTutorial)
            {
                RunNextStoryItemWithDelay(content.Delay);
            }
        }

        /// <summary>
        /// Opens the overlay and does not advance; the story waits for an outside progress event.
        /// </summary>
        private void ProcessShowPrefabItem(StoryItem storyItem)
        {
            Log(" - show prefab");
            UIManager.OpenScreen(
                ScreenType.TutorialPrefabWrapper,
                Utils.WrapToContext(new object[] { storyItem.StoryItemPrefab.Prefab, storyItem.StoryItemPrefab }));
        }

        private void ProcessHighlightButtonItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemHighlightButton;
            Log(" - highlight button: " + info.ButtonIdentifier);

            HighlightButton(info);
        }

        /// <summary>
        /// Only the overlay-opening types close anything; every other type leaves its effects in
        /// place.
        /// </summary>
        private void Rollback(StoryItem storyItem)
        {
            Log(" - ROLLBACK {0}".F(storyItem.StoryItemType));
            switch (storyItem.StoryItemType)
            {
                case StoryItemTypeE.Dialog: CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.Dialog); break;
                case StoryItemTypeE.ShowPrefab: CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TutorialPrefabWrapper); break;
                case StoryItemTypeE.HighlightButton: CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TutorialHighlightButtonWrapper); break;
                case StoryItemTypeE.HighlightUnit: CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TutorialHighlightUnitWrapper); break;
                case StoryItemTypeE.HighlightElement: CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TutorialHighlightElementWrapper); break;
            }
        }

        /// <summary>
        /// Persists the lock first, then hides matching lockers already in the scene, then advances
        /// after Delay.
        /// </summary>
        private void ProcessLockInterfaceItem(StoryItem storyItem)
        {
            var content = storyItem.StoryItemLockInterface;

            SetInterfaceLockerState(content.UnlockableItem, false);

            var lockers = InterfaceLocker.GetAllInterfaceLockers();
            foreach (var item in lockers)
            {
                if (item.Item == content.UnlockableItem)
                {
                    item.Hide();
                }
            }

            Log(" - lock interface: " + content.Identifier);
            RunNextStoryItemWithDelay(content.Delay);
        }

        /// <summary>
        /// Requests the unlocked state and shows matching lockers, but saves nothing, so the change
        /// lasts only for this session.
        /// </summary>
        private void ProcessShowLockedInterfaceItem(StoryItem storyItem)
        {
            var content = storyItem.StoryItemShowLockedInterface;

            CommandsStreams.Main.OnNext("InterfaceLocker.EventTryToChangeLockerState", content.UnlockableItem, true);

            var lockers = InterfaceLocker.GetAllInterfaceLockers();
            foreach (var item in lockers)
            {
                if (item.Item == content.UnlockableItem)
                {
                    item.Show();
                }
            }

            Log(" - show locked interface: " + content.UnlockableItem);
            RunNextStoryItemWithDelay(content.Delay);
        }

        /// <summary>
        /// Adds the missions feature and raises the update event so views refresh.
        /// </summary>
        private void ProcessUnlockMissionsItem(StoryItem storyItem)
        {
            Log("- unlock missions on globe");
            UserInfo.AddUiFeature(UserInfo.UiFeature.MissionsUnlocked);
            CommandsStreams.Main.OnNext("UserInfo.MissionsUpdated");
            RunNextStoryItemWithDelay(storyItem.StoryItemUnlockMissions.Delay);
        }

        private void ProcessLockMissionsItem(StoryItem storyItem)
        {
            Log("- lock missions");
            UserInfo.RemoveUiFeature(UserInfo.UiFeature.MissionsUnlocked);
            CommandsStreams.Main.OnNext("UserInfo.MissionsUpdated");
            RunNextStoryItemWithDelay(storyItem.StoryItemLockMissions.Delay);
        }

        /// <summary>
        /// A Time of zero advances at once.
        /// </summary>
        private void ProcessIdleItem(StoryItem storyItem)
        {
            var content = storyItem.StoryItemIdle;

            Log("- idle: " + content.Time);

            RunNextStoryItemWithDelay(content.Time);
        }

        /// <summary>
        /// With a map, the story waits until a finish condition or a progress event closes it.
        /// </summary>
        private void ProcessMoveByMapItem(StoryItem storyItem)
        {
            var content = storyItem.StoryItemMoveByMap;
            if (content.Map == null)
            {
                RunNextStoryItemWithDelay(content.Delay);
                return;
            }

            Log("- move by map: " + content.Map.name);

            ActivateInterfaceMap(content.Map);
        }

        private void ActivateInterfaceMap(UI.Screens.Story.InterfaceMap map)
        {
            _currentInterfaceMap = map;
            ProcessCurrentInterfaceMap();
        }

        /// <summary>
        /// Safe to call with no active map; it still closes any map overlay that remains.
        /// </summary>
        private void DeactivateInterfaceMap()
        {
            if (_currentInterfaceMap != null)
            {
                Log("- finish map: " + _currentInterfaceMap.name);
            }
            _currentInterfaceMap = null;

            if (_currentMapStoryItem != null)
            {
                Rollback(_currentMapStoryItem);
                _currentMapStoryItem = null;
            }
        }

        /// <summary>
        /// A zero delay advances synchronously, so a chain of zero-delay items runs in one call.
        /// Any other delay schedules a progress event for the same story.
        /// </summary>
        private void RunNextStoryItemWithDelay(float delay = 0)
        {
            if (_currentStory == null) { return; }
            var identifier = _currentStory.Identifier;

            if (Mathf.Approximately(delay, 0))
            {
                OnStoryProgress(identifier);
            }
            else
            {
                // A 2-second delay at game time 50 schedules the advance for 52, and the item is
                // marked so pause and resume do not run it twice.
                var scheduledAction = ScheduledActionFactory.CreateActionAtTime(() => StoryProgress(identifier), GameTime.Time + delay);
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
                _scheduledProgressItem = _currentStoryItem;
            }
        }

        /// <summary>
        /// Shows the interface at once. Stories tied to a mission save the unlock only when
        /// OnGameOver sees the fight won.
        /// </summary>
        private void ProcessMarkInterfaceAsUnlockedItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemMarkInterfaceAsUnlocked;

            CommandsStreams.Main.OnNext("InterfaceLocker.EventTryToChangeLockerState", info.UnlockableItem, true);

            if (!_currentStory.FightSettings.SaveOnFinishMission)
            {
                SetInterfaceLockerState(info.UnlockableItem, true);
            }

            var lockers = InterfaceLocker.GetAllInterfaceLockers();
            foreach (var item in lockers)
            {
                if (item.Item == info.UnlockableItem)
                {
                    item.Show();
                }
            }

            Log(" - mark interface as unlocked: " + info.UnlockableItem);
            RunNextStoryItemWithDelay(info.Delay);
        }

        /// <summary>
        /// Writes the lock state for the item into the user's saved interface locker state.
        /// </summary>
        private static void SetInterfaceLockerState(InterfaceLockersState.UnlockableItems unlockableItems, bool value)
        {
            UserInfo.GetUserInfo().InteraceLockerState.SetLockState(unlockableItems, value);
        }

        /// <summary>
        /// Sets active state, visibility and the renderer for each object together, then logs the
        /// object names.
        /// </summary>
        private void ProcessToggleObjectsItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemToggleObjects;

            var names = new List<string>();
            Array.ForEach(info.Objects, item =>
            {
                item.SetActive(info.Activate);
                item.SetVisible(info.Activate);

                var renderer = item.GetComponent<Renderer>();
                if (renderer != null) { renderer.enabled = info.Activate; }

                names.Add(item.name);
            });

            Log(" - {0} objects: {1}".F(info.Activate ? "activate" : "deactivate", string.Join(", ", names.ToArray())));
            RunNextStoryItemWithDelay(info.Delay);
        }

        /// <summary>
        /// Hides or shows by scale, leaving the objects active.
        /// </summary>
        private void ProcessToggleObjectsByIdItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemToggleObjectsById;

            var listToToggle = new List<TutorialCanvasObject>();
            // Collects matches through a callback that each TutorialCanvasObject answers, before
            // any scaling takes place.
            CommandsStreams.Main.OnNext("TutorialCanvasObject.EventGet", new Action<TutorialCanvasObject>(canvasObject =>
            {
                if (canvasObject.Identifier == info.Identifier)
                {
                    listToToggle.Add(canvasObject);
                }
            }));

            foreach (var item in listToToggle)
            {
                item.gameObject.transform.localScale = info.Activate ? Vector3.one : Vector3.zero;
            }
            
            Log(" - {0} objects with id {1}".F(info.Activate ? "activate" : "deactivate", info.Identifier));
            RunNextStoryItemWithDelay(info.Delay);
        }

        /// <summary>
        /// Always updates local progress. Stories tied to a mission, or runs with saving disabled,
        /// send only a stats command; all others save progress through SaveTutorialProgress.
        /// </summary>
        private void SetStoryProgress(Story currentStory, int progress)
        {
            var id = currentStory.Identifier;
            UserInfo.Tutorials.SetValueAlways(id, progress);
            if (ConsoleManager.DisableTutorialSaving || currentStory.FightSettings.SaveOnFinishMission)
            {
                // The description comes from whichever item is current and is empty when none is.
                var desc = _currentStoryItem != null ? _currentStoryItem.GetContent().Description : string.Empty;
                var command = new SetTutorialStatCommand(currentStory.Identifier, desc, progress)
                {
                    OnSuccess = data => { },
                    OnError = Debug.LogError
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
            else
            {
                SaveTutorialProgress(currentStory, progress, false);
            }
        }

        /// <summary>
        /// Sends progress to the server; noStat is true only from OnGameOver. Errors are logged and
        /// successes ignored.
        /// </summary>
        private void SaveTutorialProgress(Story currentStory, int progress, bool noStat)
        {
            var desc = _currentStoryItem != null ? _currentStoryItem.GetContent().Description : string.Empty;
            var command = new SetTutorialCommand(currentStory.Identifier, progress, desc, noStat) 
            {
                OnSuccess = data => {},
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        /// <summary>
        /// A missing unit logs a warning and leaves the story waiting on this item.
        /// </summary>
        private void ProcessHighlightUnitItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemHighlightUnit;
            var unit = TutorialUnit.FindUnit(info.UnitIdentifier);

            if (unit == null)
            {
                Debug.LogWarning("TutorialUnit with identifier {0} not found!".F(info.UnitIdentifier));
                return;
            }

            Log(" - highlight unit: " + info.UnitIdentifier);

            var context = Utils.WrapToContext(new object[] { unit, info.PhraseCode, info });

            UIManager.OpenScreen(ScreenType.TutorialHighlightUnitWrapper, context);
        }

        /// <summary>
        /// A missing element logs a warning and leaves the story waiting on this item.
        /// </summary>
        private void ProcessHighlightElementItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemHighlightElement;
            var element = TutorialElement.FindElement(info.ElementIdentifier);

            if (element == null)
            {
                Debug.LogWarning("TutorialElement with identifier {0} not found!".F(info.ElementIdentifier));
                return;
            }

            Log(" - highlight element: " + info.ElementIdentifier);

            var context = Utils.WrapToContext(new object[] { element, info });

            UIManager.OpenScreen(ScreenType.TutorialHighlightElementWrapper, context);
        }

        /// <summary>
        /// If the unit or its Unit component is missing, the story does not advance, though the log
        /// line is still printed.
        /// </summary>
        private void ProcessModifyBlackboardItem(StoryItem storyItem)
        {
            var info = storyItem.StoryItemModifyBlackboard;

            var tutorialUnit = TutorialUnit.GetAllTutorialUnits().Find(item => item.Identifier == info.UnitIdentifier);

            Log(" - modify blackboard: " + info.Param + ", value " + info.Value);

            if (tutorialUnit == null) { return; }

            var unit = tutorialUnit.GetComponent<Unit>();

            if (unit == null) { return; }

            CommandsStreams.Main.OnNext(EVENT_CHANGE_BLACKBOARD, unit.Id, info);

            RunNextStoryItemWithDelay(info.Delay);
        }

        private void OnEventGetCurrentStory(Action<Story> callback)
        {
            callback(_currentStory);
        }

        /// <summary>
        /// Removes progress for unfinished resettable stories and for every story tied to a
        /// mission, so they can start again.
        /// </summary>
        private void OnMissionBreak()
        {
            foreach (var story in _stories)
            {
                int cnt;
                if (story.ResetIfUnfinished && UserInfo.Tutorials.TryGetValue(story.Identifier, out cnt))
                {
                    if (cnt < FINISH_STORY_INDEX)
                    {
                        UserInfo.Tutorials.Remove(story.Identifier);
                    }
                }

                if (story.FightSettings.SaveOnFinishMission)
                {
                    UserInfo.Tutorials.Remove(story.Identifier);
                }
            }
        }

        /// <summary>
        /// A defeat only arms the reset. A victory marks every matching mission story finished and
        /// applies its saved unlocks.
        /// </summary>
        private void OnGameOver(GameOverData data)
        {
            if (data.CurrentStatus != GameOverData.Status.Victory)
            {
                _triggeredResetTutorialAction.Set();
                return;
            }

            foreach (var story in _stories)
            {
                if (!story.FightSettings.SaveOnFinishMission) { continue; }

                if (story.FightSettings.MissionId != data.LocalGameId) { continue; }
                if (!GetStorage().Missions.ContainsKey(data.LocalGameId)) { continue; }

                // Converts the zero-based fight index to the one-based number that FightNumber
                // uses.
                var missionFight = GetStorage().Missions[data.LocalGameId].GetCurrentFightIndex(UserInfo) + 1;
                if (missionFight < story.FightSettings.FightNumber) { continue; }

                foreach (var storyItem in story.StoryItems)
                {
                    if (storyItem.StoryItemType == StoryItemTypeE.MarkInterfaceAsUnlocked)
                    {
                        SetInterfaceLockerState(storyItem.StoryItemMarkInterfaceAsUnlocked.UnlockableItem, true);
                    }
                }

                SetStoryProgress(story, FINISH_STORY_INDEX);
                SaveTutorialProgress(story, FINISH_STORY_INDEX, true);
                Log("Finish story {0} on fight complete".F(story.Identifier));
            }
        }

        /// <summary>
        /// Also opens the mine resource tutorial once, one frame of game time later, when any mine
        /// has reached the configured tutorial limit.
        /// </summary>
        private void OnGlobeVisible()
        {
            if (_currentInterfaceMap != null)
            {
                var finishCondition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.GlobeOpen);
                if (finishCondition != null)
                {
                    DeactivateInterfaceMap();
                    RunNextStoryItemWithDelay();
                }                
            }

            // The feature flag makes the tutorial show only once.
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo.HasUiFeature(UserInfo.UiFeature.MineResourcesShowed)) { return; }
            if (!userInfo.Mines.Points.Any(
                    mineInfo => mineInfo.MinedCount.CurrentValue >=
                        GetStorage().MinesSettings.MineResourseTutorialLimit))
            {
                return;
            }

            userInfo.AddUiFeature(UserInfo.UiFeature.MineResourcesShowed);

            var scheduledAction = ScheduledActionFactory.CreateActionAtTime(() => UIManager.OpenScreen(ScreenType.MineResourceTutorial, null),
                GameTime.Time + GameTime.DeltaTime);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
        }

        /// <summary>
        /// Sending a drone counts as having seen the mine tutorial.
        /// </summary>
        private void OnSendDrone(int value)
        {
            if (!UserInfo.HasUiFeature(UserInfo.UiFeature.MineResourcesShowed))
            {
                UserInfo.AddUiFeature(UserInfo.UiFeature.MineResourcesShowed);
            }

            if (_currentInterfaceMap == null) { return; }
            if (_currentInterfaceMap.FinishConditions.All(item => item.Condition != InterfaceMap.FinishConditionE.DroneSentToMine)) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        /// <summary>
        /// A point selection can change which map entry fits.
        /// </summary>
        private void OnSelectGlobePoint(ServerData.GlobePoints pointData, Transform transform)
        {
            ProcessCurrentInterfaceMap();
        }

        private void OnGlobeHidden()
        {
            if (_currentInterfaceMap == null) { return; }
            var finishCondition = _currentInterfaceMap.FinishConditions.Find(item => item.Condition == InterfaceMap.FinishConditionE.GlobeClosed);
            if (finishCondition == null) { return; }

            DeactivateInterfaceMap();
            RunNextStoryItemWithDelay();
        }

        private void OnHudStateChnge(HudStateData hudStateData)
        {
            _hudStateData = hudStateData;
        }

        /// <summary>
        /// A one-shot latch: Set arms it, and Execute runs OnExecute only when armed, then disarms
        /// it.
        /// </summary>
        private abstract class TriggeredAction
        {
            private bool _trigger;

            protected abstract void OnExecute();

            public void Set()
            {
                _trigger = true;
            }

            public void Reset()
            {
                _trigger = false;
            }

            public void Execute()
            {
                if (!_trigger)
                {
                    return;
                }

                OnExecute();
                Reset();
            }
        }

        /// <summary>
        /// Runs OnMissionBreak on the controller given at construction.
        /// </summary>
        private sealed class TriggeredResetTutorialAction : TriggeredAction, IDisposable
        {
            private StoryController _storyController;

            public TriggeredResetTutorialAction(StoryController storyController)
            {
                _storyController = storyController;
            }

            protected override void OnExecute()
            {
                if (_storyController != null)
                {
                    _storyController.OnMissionBreak();
                }
            }

            /// <summary>
            /// Drops the controller reference so a later Execute does nothing.
            /// </summary>
            public void Dispose()
            {
                _storyController = null;
            }
        }
    }
}
