/*
 * Lab screen that shows the player's technologies in a virtual list under three tabs. Init, run
 * from Start, gives each tab a filter and a comparison. Choosing a tab passes them to SetFilter,
 * which filters and sorts the player's technologies, wraps them as adapter data and installs a new
 * TechnologyAdapter; UpdateItem then fills each row. While enabled, the screen listens for events:
 * show-info opens the technology info screen, learning-start reapplies the current filter, and the
 * learned, ready-to-receive and close events close the screen.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UIExtension.Controllers;
using UnityEngine;

namespace UI.Screens.TechnologiesList
{
    [UiScreen(Type = ScreenType.Laboratory)]
    public class TechnologiesScreen : VirtualList, IInitWithContext
    {
        /// <summary>
        /// The payload is a storage Technology; OnShowTech looks up the player's matching
        /// technology for it.
        /// </summary>
        public const string EVENT_SHOW_TECH_INFO = "TechnologiesScreen.ShowTechInfo";

        public TechnologiesTab TabAvailable;
        public TechnologiesTab TabLearned;
        public TechnologiesTab TabSpecial;

        public GameObject TechnologyInfoPrefab;

        private List<TechnologyAdapter.Data> _techList = new List<TechnologyAdapter.Data>();
        /// <summary>
        /// Remembered, together with _comparison, so UpdateContent can reapply the last tab after
        /// learning starts or the screen is opened again.
        /// </summary>
        private System.Predicate<ServerSide.UserInfo.Technology> _filter;
        private System.Comparison<ServerSide.UserInfo.Technology> _comparison;

        /// <summary>
        /// Sort rank for the Available tab, lowest first: in progress 0, the Unvisited, Visited,
        /// VisitedDiscount and Received group 1, discount complete 2, discount in progress 3,
        /// blocked 4, announced 5. For example, LearningInProgress (0) comes before Announced (5).
        /// </summary>
        private Dictionary<Technology.LearningStateE, int> _stateOrder = new Dictionary<Technology.LearningStateE, int>
        {
            {Technology.LearningStateE.NotVisible, -1},
            {Technology.LearningStateE.Unvisited, 1},
            {Technology.LearningStateE.Visited, 1},
            {Technology.LearningStateE.VisitedDiscount, 1},
            {Technology.LearningStateE.Blocked, 4},
            {Technology.LearningStateE.Announced, 5},
            {Technology.LearningStateE.DiscountProgress, 3},
            {Technology.LearningStateE.DiscountComplete, 2},
            {Technology.LearningStateE.LearningInProgress, 0},
            {Technology.LearningStateE.LearningComplete, -1},
            {Technology.LearningStateE.Received, 1},
        };

        private Storage _storage;
        private ServerSide.AuthServer _authServer;
        private Yarx.CompositeDisposable _subscriptions;
        private ServerSide.UserInfo _userInfo;
        private TechnologiesTab _prevTab;

        public void Awake()
        {
            base.Awake();

            _authServer = ServerSide.AuthServer.Get();
            _storage = Storage.GetStorage();
            // Read once here, so a later UserInfo value is not picked up by this screen.
            _userInfo = _authServer.UserInfo.CurrentValue;
        }

        private void OnEnable()
        {
            _subscriptions = new Yarx.CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<Technology>(EVENT_SHOW_TECH_INFO, OnShowTech),
                CommandsStreams.Main.Subscribe("TechnologyInfoScreen.EventTechListClose", Close),
                CommandsStreams.Main.Subscribe<int>("TechnologyInfoScreen.EventTechLearningStart", techId => {UpdateContent();}), 
                CommandsStreams.Main.Subscribe<int>("TechnologyLearnController.EventTechnologyReadyForRecieve", techId => {OnTechReadyForRecieve();}),
                CommandsStreams.Main.Subscribe<int>("UserInfo.EventTechnologyLearned", techId => {Close();})
            };

            // Each enable resets to the Available tab. On the first enable Start has not yet run,
            // so the tab filters are still null, SetFilter returns early, and Init fills the list
            // afterwards.
            TabAvailable.SetActive(true);
            TabLearned.SetActive(false);
            TabSpecial.SetActive(false);
            SetFilter(TabAvailable.Filter, TabAvailable.Comparison);
        }

        void Start()
        {
            Init();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnShowTech(Technology tech)
        {
            // uTech is null when the player has no matching technology; it is wrapped into the
            // context anyway.
            var uTech = _userInfo.Technologies.FirstOrDefault(userTech => userTech.Id == tech.Id);
            var context = Utils.WrapToContext(tech, uTech);
            UIManager.OpenScreen(ScreenType.TechnologyInfo, context, false);
        }

        /// <summary>
        /// A technology is listed in the Available or Learned tab unless it is hidden or waits to
        /// be received; a player without the technology has nothing to list.
        /// </summary>
        public static bool CanShowInList(ServerSide.UserInfo.Technology technology)
        {
            if (technology == null)
                return false;

            var state = technology.StorageTech.LearningState.CurrentValue;
            return state != Technology.LearningStateE.NotVisible && state != Technology.LearningStateE.LearningComplete;
        }

        private void Close()
        {
            UIManager.CloseScreen(ScreenType.Laboratory);
        }

        private void Init()
        {
            // The Available tab accepts these eight states. NotVisible and LearningComplete are
            // left out, and Received goes to the Learned tab instead.
            var availStates = new[]
            {
                Technology.LearningStateE.Unvisited,
                Technology.LearningStateE.Visited,
                Technology.LearningStateE.VisitedDiscount,
                Technology.LearningStateE.DiscountProgress,
                Technology.LearningStateE.DiscountComplete,
                Technology.LearningStateE.LearningInProgress,
                Technology.LearningStateE.Blocked,
                Technology.LearningStateE.Announced,
            };
            TabAvailable.Init(this, _storage, "TechTabAvailable",
                              x => Utils.Contains(availStates, x.StorageTech.LearningState.CurrentValue),
                              AvailableTechnologyComparer);

            TabLearned.Init(this, _storage, "TechTabLearned",
                            x => x.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Received,
                            (a, b) => b.StudyTime.CompareTo(a.StudyTime));

            TabSpecial.Init(this, _storage, "TechTabSpecial",
                            x => false,
                            (a, b) => 0);

            // Repeats the tab setup from OnEnable, because on the first enable the filters did not
            // exist yet.
            TabAvailable.SetActive(true);
            SetFilter(TabAvailable.Filter, TabAvailable.Comparison);
        }

        /// <summary>
        /// Sorts by state rank ascending. On a tie, Announced technologies sort by unlock level
        /// ascending; all others sort by newer OpenTime first, then Order, then Id. Example: two
        /// Visited technologies with open times 10 and 20 are listed as 20, then 10.
        /// </summary>
        private int AvailableTechnologyComparer(ServerSide.UserInfo.Technology a, ServerSide.UserInfo.Technology b)
        {
            var aState = a.StorageTech.LearningState.CurrentValue;
            var bState = b.StorageTech.LearningState.CurrentValue;
            // The dictionary indexer throws for any state missing from _stateOrder.
            var aOrder = _stateOrder[aState];
            var bOrder = _stateOrder[bState];
            var stateCmp = aOrder.CompareTo(bOrder);
            var isEquals = stateCmp == 0;

            if (isEquals)
            {
                // Only Announced has rank 5, so when the ranks tie and a is Announced, b is
                // Announced too.
                if (a.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Announced)
                {
                    return a.StorageTech.UnlockLevel.CompareTo(b.StorageTech.UnlockLevel);
                }

                var techCmp = b.OpenTime.CompareTo(a.OpenTime);

                if (techCmp == 0)
                {
                    var orderCmp = a.StorageTech.Order.CompareTo(b.StorageTech.Order);
                    return orderCmp == 0 ? a.Id.CompareTo(b.Id) : orderCmp;
                }

                return techCmp;
            }

            return stateCmp;
        }

        public void OnTabClick(TechnologiesTab tab)
        {
            TabAvailable.SetActive(tab == TabAvailable);
            TabLearned.SetActive(tab == TabLearned);
            TabSpecial.SetActive(tab == TabSpecial);

            // _prevTab starts as null, so the first click always plays the sound and later clicks
            // on the same tab do not.
            if (tab != _prevTab)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction",
                    BaseScene.SoundManager.ActionE.TechTabSwitch);
            }

            _prevTab = tab;

            if (tab == TabAvailable)
            {
                SetFilter(TabAvailable.Filter, TabAvailable.Comparison);
            }
            else if (tab == TabLearned)
            {
                SetFilter(TabLearned.Filter, TabLearned.Comparison);
            }
            else if (tab == TabSpecial)
            {
                SetFilter(TabSpecial.Filter, TabSpecial.Comparison);
            }
        }

        private void SetFilter(System.Predicate<ServerSide.UserInfo.Technology> filter,
                               System.Comparison<ServerSide.UserInfo.Technology> comparison)
        {
            // A missing filter or comparison leaves the list as it is; this is the case before
            // Init has run.
            if (filter == null || comparison == null)
            {
                return;
            }

            _filter = filter;
            _comparison = comparison;
            _techList.Clear();

            var filteredTech = _userInfo.Technologies.ToList().FindAll(filter);

            // Ties in the tab's comparison fall back to the technology's own CompareTo.
            filteredTech.Sort((a, b) =>
            {
                var cmp = _comparison(a, b);

                if (cmp == 0)
                {
                    cmp = a.CompareTo(b);
                }

                return cmp;
            });

            _techList = filteredTech.ConvertAll(tech => new TechnologyAdapter.Data() {UserTechnology = tech});

            // A fresh adapter is installed on every call, built from the new list.
            SetAdapter(new TechnologyAdapter(_techList));
        }

        public void InitWithContext(object context)
        {
            // Opening the screen reapplies the current tab with fresh player data.
            UpdateContent();
        }

        private void UpdateContent()
        {
            SetFilter(_filter, _comparison);
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            var itemData = data as TechnologyAdapter.Data;

            // Rows whose data isn't TechnologyAdapter.Data, and any row before the storage is set,
            // are left untouched.
            if (itemData == null || _storage == null)
            {
                return;
            }

            go.GetComponent<TechnologyInList>().Init(itemData.UserTechnology);
        }

        void OnTechReadyForRecieve()
        {
            Close();
            // The screen is closed first, then the camera is told to focus on the lab technologies
            // entry.
            CommandsStreams.Main.OnNext("CameraFocusTarget.eventFocusOnTarget",
                UI.Notifications.FeaturesNotificationsController.PriorityEntry.LabTechnologies);
        }
    }
}
