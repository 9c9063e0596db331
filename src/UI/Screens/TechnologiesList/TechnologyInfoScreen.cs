/*
 * Detail screen for one technology, opened with a context that holds the user's technology record
 * and a flag saying whether it came from the 3D canvas. InitWithContext marks the technology
 * visited, fills in the picture, profits and prices, and subscribes to the user state, the
 * learning state, the tracking flag and the ready-for-receive event. Those handlers drive the
 * "ResearchState", "SaleState", "isNoRes" and "isTracking" animator parameters, and Update keeps
 * the timers and boost cost current while learning. The learn and boost buttons send server
 * commands through the main command stream and close the screen on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Screens.TechnologiesList
{
    [UiScreen (Type = ScreenType.TechnologyInfo)]
    public class TechnologyInfoScreen : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Raised after a learn command succeeds, carrying the technology id, once this screen has
        /// closed.
        /// </summary>
        public const string EVENT_TECH_LEARNING_START = "TechnologyInfoScreen.EventTechLearningStart";
        /// <summary>
        /// Raised on learn success, before this screen closes.
        /// </summary>
        public const string EVENT_TECH_LIST_CLOSE = "TechnologyInfoScreen.EventTechListClose";
        private const string NOT_ENOUGH_REACTOR_LEVEL_PHRASE_ID = "TechInfoRequireReactor";
        private const string NOT_LEARNED_TECHNOLOGY_PHRASE_ID = "StorageReqTechtext";
        public Transform LearnButton;
        [UsedImplicitly]
        public ResourceCountIcon[] UndiscountedPriceResources;
        [UsedImplicitly]
        public ResourceCountIcon[] PriceResources;
        [SerializeField]
        private Text[] _timers;
        public Text Description;
        [SerializeField]
        private Text _blockingDescription;
        [SerializeField]
        private Text _blockingTechDescription;
        [SerializeField]
        private ContainerManager _profitsContainer;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Image _additionalIcon;
        [SerializeField]
        private Text _accelerateCostLabel;
        [SerializeField]
        private Text _notAvailableLabel;
        [SerializeField]
        private TechnologyDiscountInformation _technologyDiscount;
        private ServerSide.UserInfo.Technology _tech;
        private ServerData.Technology _storageTech;
        private Yarx.CompositeDisposable _subscriptions;
        private ServerData.Storage _storage;
        private Animator _animator;
        private TutorialButton _tutorButton;
        private UserInfo _userInfo;
        /// <summary>
        /// FillContent clears this when any price slot costs more than the user has.
        /// </summary>
        private bool _isEnoughMoney;
        /// <summary>
        /// Discounted price of each shown slot, watched by _moneyObserver to keep "isNoRes"
        /// current.
        /// </summary>
        private List<UserMoneyObserver.PriceItem> _fullPrice;
        private UserMoneyObserver _moneyObserver;
        /// <summary>
        /// Read from the context. When true, the terminal button reopens the laboratory screen.
        /// </summary>
        private bool _openedFrom3dCanvas;

        /// <summary>
        /// Setter-only shorthands that write the enum values into the animator's integer
        /// parameters. The enum numbers must match the animator.
        /// </summary>
        private AnimatorResearchStateE AnimatorResearchState
        {
            set { _animator.SetInteger("ResearchState", (int) value); }
        }

        private AnimatorSaleStateE AnimatorSaleState { set { _animator.SetInteger("SaleState", (int)value); } }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _storage = ServerData.Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
        }

        /// <summary>
        /// Subscribes again when the object is re-enabled after initialisation. Before
        /// InitWithContext there is nothing to watch.
        /// </summary>
        private void OnEnable()
        {
            if (_tech == null || _storageTech == null)
            {
                return;
            }
			_subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(_tech.State.Subscribe(OnStateChanged));
            _subscriptions.Add(_storageTech.LearningState.Subscribe(OnLearningStateChanged));
            _subscriptions.Add(_tech.Tracking.Subscribe(OnTrackingChange));
        }

        /// <summary>
        /// The money observer and the discount info are rebuilt only by InitWithContext, not by
        /// OnEnable.
        /// </summary>
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _moneyObserver);
            _technologyDiscount.Dispose();
        }

        private void Update()
        {
            UpdateAccelerateCostLabel();
        }

        // IInitWithContext implementation
        public void InitWithContext(object context)
        {
            // Reset before reading, so a value from an earlier opening does not carry over.
            _openedFrom3dCanvas = false;
            context.GetFromContext(ref _openedFrom3dCanvas);
            var technology = context.GetFromContext<ServerSide.UserInfo.Technology>();
            // Opening the screen moves an Unvisited technology to Visited. The second check reads
            // the state again, and moves a Visited technology whose discount is unlocked to the
            // discount-visited state.
            if (technology.StorageTech.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Unvisited)
            {
                technology.StorageTech.MarkTechAsVisited();
            }
            if (technology.StorageTech.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Visited &&
                technology.HasDiscount)
            {
                technology.StorageTech.MarkTechDiscountAsVisited();
            }
			_tech = technology;
			_storageTech = technology.StorageTech;
			
            _technologyDiscount.Initialize(_tech);

            _isEnoughMoney = true;

            // Drops subscriptions left by an earlier opening or by OnEnable before making new
            // ones.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new Yarx.CompositeDisposable();

            FillContent();
            _subscriptions.Add(_tech.State.Subscribe(OnStateChanged));
            _subscriptions.Add(_storageTech.LearningState.Subscribe(OnLearningStateChanged));
            _subscriptions.Add(_tech.Tracking.Subscribe(OnTrackingChange));
            // Closes the screen when any technology becomes ready to receive. The id passed with
            // the event is not checked.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("TechnologyLearnController.EventTechnologyReadyForRecieve",
                (techId => { Close(); })));

            _tutorButton = LearnButton.gameObject.GetComponent<TutorialButton>();
            if (_tutorButton != null)
            {
                // The identifier includes the technology id, so the tutorial can point at this
                // screen's learn button for a specific technology.
                _tutorButton
                    .Identifier = "TechnologyInfoLearnButton_" + technology.StorageTech.Id;
                CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
            }

            // Fills the timers and the boost cost at once instead of waiting for the next Update.
            UpdateAccelerateCostLabel();
        }

        private void FillContent()
        {
            _image.sprite = AtlasManager.Load(_storageTech.Picture);
            _additionalIcon.enabled = !string.IsNullOrEmpty(_storageTech.AdditionalPicture);
            _additionalIcon.sprite = Resources.Load<Sprite>(_storageTech.AdditionalPicture);

            // Profit rows are rebuilt from scratch on every fill.
            _profitsContainer.Clear();
            _storageTech.Profits.ForEach(profit =>
            {
                GameObject item = _profitsContainer.AddPrefabItem();
                TechnologyBenefit script = item.GetComponent<TechnologyBenefit>();
                script.Initialize(profit.Description, profit.Type, null);
            });

            // All slots are hidden first, so slots beyond the price count stay hidden.
            foreach (ResourceCountIcon priceResource in PriceResources)
            {
                priceResource.gameObject.SetActive(false);
            }

            foreach (ResourceCountIcon resource in UndiscountedPriceResources)
            {
                resource.gameObject.SetActive(false);
                // The undiscounted icons do not follow the user's resource count.
                resource.ObserveUserResourceCount = false;
            }

            _fullPrice = new List<UserMoneyObserver.PriceItem>();
            // The number of slots shown is the smallest of the two icon arrays and the price list.
            // Example: 3 and 4 icons with 2 price entries show 2 slots.
            int count = Mathf.Min(PriceResources.Length, UndiscountedPriceResources.Length, _storageTech.Price.Count);
            // A copy is sorted, so the stored price list keeps its order.
            List<ServerData.Money> price = _storageTech.Price.Clone();
            price.Sort();
            for (int i = 0; i < count; i++)
            {
                ServerData.Money.MoneyStruct priceMoney = price[i].Data;

                /////////////////////// Цена без скидки.
                ResourceCountIcon undiscountedPriceScript = UndiscountedPriceResources[i];
                // The undiscounted price is always passed true as its last argument, unlike the
                // discounted slot, which passes the user's money check.
                undiscountedPriceScript.SetPrice(priceMoney.Money, priceMoney.MoneyType, true);
                undiscountedPriceScript.gameObject.SetActive(true);

                ResourceCountIcon priceScript = PriceResources[i];
                int moneyValue = priceMoney.Money;
                if (_tech.HasDiscount)
                {
                    // The discount percent from the economic settings is applied and the result
                    // rounded down. Example: 25 percent off 150 gives floor(0.75 × 150) = 112.
                    float discount = 1.0f - _storage.EconomicSettings.TechnologyDiscount / 100.0f;
                    moneyValue = Mathf.FloorToInt(discount * priceMoney.Money);
                }
                UserMoneyObserver.PriceItem moneyItem = new UserMoneyObserver.PriceItem(priceMoney.MoneyType.Code.ToString(), moneyValue);
                _fullPrice.Add(moneyItem);

                // Each slot is checked on its own, and a single short slot clears _isEnoughMoney.
                bool hasMoneyValue = _userInfo.IsEnoughMoney(moneyItem);


                priceScript.SetPrice(moneyValue, priceMoney.MoneyType, hasMoneyValue);
                priceScript.gameObject.SetActive(true);

                if (hasMoneyValue == false)
                {
                    _isEnoughMoney = false;
                }
            }

            // The previous observer is disposed before the new price list is watched. Its callback
            // sets "isNoRes" whenever it reports not enough money, and Update runs that check once
            // now.
            Utils.DisposeAndSetNull(ref _moneyObserver);
            _moneyObserver = new UserMoneyObserver(_fullPrice, isEnoughMoney =>
            {
                _animator.SetBool("isNoRes", !isEnoughMoney);
            });
            _moneyObserver.Update();
        }


        private void OnLearningStateChanged(ServerData.Technology.LearningStateE state)
        {
            // Skips updates while the screen is hidden.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            // Sale state: no sale once the technology is learned or has no discount. Otherwise it
            // is ready or not ready depending on whether the discount was received.
            bool isTechnologyLearned = _userInfo.IsTechnologyLearned(_tech.Id);
            if (!isTechnologyLearned &&
                _technologyDiscount.IsTechnologyHasDiscount)
            {
                AnimatorSaleState = _technologyDiscount.HasReceivedDiscount()
                    ? AnimatorSaleStateE.SaleReady
                    : AnimatorSaleStateE.SaleNotReady;
            }
            else
            {
                AnimatorSaleState = AnimatorSaleStateE.NoSale;
            }

            // Looks for any technology currently being learned, because this one cannot start
            // while another is in progress.
            UserInfo.Technology learningTechnology = _userInfo.Technologies.Find(technology => technology.StorageTech.LearningState.CurrentValue ==
                                                                                               ServerData.Technology.LearningStateE.LearningInProgress);

            // While a different technology is learning, blocked and announced technologies still
            // show why, and every other state shows the "learning another" message. This branch
            // switches on the current state rather than on the argument.
            if (!isTechnologyLearned &&
                learningTechnology != null &&
                learningTechnology.Id != _tech.Id)
            {
                switch (_tech.StorageTech.LearningState.CurrentValue)
                {
                    case ServerData.Technology.LearningStateE.Blocked:
                        // The first failed restriction decides between the technology-blocked look
                        // and the general blocked look.
                        Condition blockingCondition = UserInfo.GetUserInfo().GetFailedCondition(_storageTech.GetRestrictions());
                        AnimatorResearchState = blockingCondition.ConditionType == ConditionType.Technology
                            ? AnimatorResearchStateE.BlockedTech
                            : AnimatorResearchStateE.Blocked;
                        SetBlockingDescription();
                        break;
                    case ServerData.Technology.LearningStateE.Announced:
                        AnimatorResearchState = AnimatorResearchStateE.Blocked;
                        SetAnnouncedDescription();
                        break;
                    default:
                        AnimatorResearchState = AnimatorResearchStateE.NotAvailable;
                        _notAvailableLabel.text = _storage.GetPhrase("TechListStateLearningAnother");
                        break;
                }
            }
            else
            {
                // Reached when nothing else is learning, or this technology is learned or is the
                // one being learned.
                switch (state)
                {
                    case ServerData.Technology.LearningStateE.LearningInProgress:
                        AnimatorResearchState = AnimatorResearchStateE.LearningInProgress;
                        break;
                    case ServerData.Technology.LearningStateE.LearningComplete:
                    case ServerData.Technology.LearningStateE.Received:
                        // Completed and received technologies both show the learned message.
                        AnimatorResearchState = AnimatorResearchStateE.NotAvailable;
                        _notAvailableLabel.text = _storage.GetPhrase("TechListStateLearned");
                        break;
                    case ServerData.Technology.LearningStateE.Blocked:
                        Condition failedCondition = UserInfo.GetUserInfo().GetFailedCondition(_storageTech.GetRestrictions());
                        AnimatorResearchState = failedCondition.ConditionType == ConditionType.Technology
                            ? AnimatorResearchStateE.BlockedTech
                            : AnimatorResearchStateE.Blocked;
                        SetBlockingDescription();

                        break;
                    case ServerData.Technology.LearningStateE.Announced:
                        AnimatorResearchState = AnimatorResearchStateE.Blocked;
                        SetAnnouncedDescription();
                        break;
                    default:
                        // States not listed above land here, for example Unvisited, Visited and
                        // VisitedDiscount.
                        AnimatorResearchState = AnimatorResearchStateE.Default;
                        break;
                }
            }
        }

        private void SetAnnouncedDescription()
        {
            // The announced look shows the unlock level in the general blocking label.
            int userLevel = _tech.StorageTech.UnlockLevel;
            _blockingDescription.text = userLevel.ToString();
        }

        private void SetBlockingDescription()
        {
            // Reactor conditions fill the text with the minimum level, and technology conditions
            // with the title of the required technology. The phrase id is fetched before the
            // arguments, so an unknown condition type logs a warning and then
            // GetBlockedDescriptionArguments throws.
            Condition failedCondition = UserInfo.GetUserInfo().GetFailedCondition(_storageTech.GetRestrictions());
            string blockedDescriptionPhraseId = GetBlockedDescriptionPhraseId(failedCondition);
            object blockedDescriptionArguments = GetBlockedDescriptionArguments(failedCondition);
            GetBlockingText(failedCondition).text = _storage.GetPhrase(blockedDescriptionPhraseId).F(blockedDescriptionArguments);
        }

        /// <summary>
        /// Only reactor and technology conditions have arguments. Any other type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static object GetBlockedDescriptionArguments(Condition failCondition)
        {
            switch (failCondition.ConditionType)
            {
                case ConditionType.Reactor:
                    return ((ServerData.RestrictionType.Restriction.ConditionStruct.BuildingRestriction) failCondition.ConditionObject).LevelMin;
                case ConditionType.Technology:
                    return ((ServerData.RestrictionType.Restriction.ConditionStruct.TechnologyRestriction) failCondition.ConditionObject).Technology.Title;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Technology conditions get their own label. Reactor conditions and any other type use the
        /// general blocking label.
        /// </summary>
        private Text GetBlockingText(Condition failCondition)
        {
            switch (failCondition.ConditionType)
            {
                case ConditionType.Reactor:
                    return _blockingDescription;
                case ConditionType.Technology:
                    return _blockingTechDescription;
                default:
                    return _blockingDescription;
            }
        }

        /// <summary>
        /// Unknown types log a warning and return an empty id.
        /// </summary>
        private static string GetBlockedDescriptionPhraseId(Condition failedCondition)
        {
            string id = string.Empty;

            if (failedCondition.ConditionType == ConditionType.Reactor)
            {
                id = NOT_ENOUGH_REACTOR_LEVEL_PHRASE_ID;
            }
            else if (failedCondition.ConditionType == ConditionType.Technology)
            {
                id = NOT_LEARNED_TECHNOLOGY_PHRASE_ID;
            }
            else
            {
                Debug.LogWarning("Unknown condition type = " + failedCondition.ConditionType);
            }

            return id;
        }

        private void OnStateChanged(ServerSide.UserInfo.Technology.StateE newState)
        {
            // The timers show the study duration only while the user technology is Available, and
            // the learn button is visible only then.
            bool timerActive = _tech != null &&
                               _tech.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.Available;
            Array.ForEach(_timers, item => item.text = GetTimeString(_tech));

            Description.text = _storageTech.Title;

            LearnButton.gameObject.SetActive(timerActive);
        }

        private string GetTimeString(ServerSide.UserInfo.Technology tech)
        {
            return tech != null && tech.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.Available
                ? _storageTech.Duration.ToGameString(false)
                : string.Empty;
        }

        /// <summary>
        /// Only an Available technology can start learning. The current game time is sent as a Unix
        /// timestamp cast to int. On success the list is told to close, this screen closes, and the
        /// start event carries the id.
        /// </summary>
        public void OnLearn()
        {
            if (_tech.State.CurrentValue != ServerSide.UserInfo.Technology.StateE.Available)
            {
                return;
            }

            long readyForRecieveTime = TimeManager.Get().Now.GetUnixTimeStampUtc();
            LearnTechCommand command = new LearnTechCommand(_tech.Id, (int)readyForRecieveTime);
            command.OnSuccess = (data) =>
            {
                CommandsStreams.Main.OnNext(EVENT_TECH_LIST_CLOSE);
                Close();
                CommandsStreams.Main.OnNext(EVENT_TECH_LEARNING_START, _tech.Id);
            };
            command.OnError = OnError;
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        public void OnLearningBoost()
        {
            if (_tech.State.CurrentValue != ServerSide.UserInfo.Technology.StateE.Learning)
            {
                return;
            }

            // The boost price comes from the remaining time. The command is sent only when the
            // user can pay; otherwise nothing happens.
            TimeSpan timeleft = _tech.StudyTime - TimeManager.Get().Now;
            UserInfo.MoneyCount price = AdminInfo.GetTimeCostMoney(timeleft);
            if (UserInfo.GetUserInfo().CheckEnoughMoney(price))
            {
                BoostTechCommand cmd = new BoostTechCommand(_tech.Id);
                cmd.OnSuccess = OnLearningBoostSuccess;
                cmd.OnError = OnError;
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
            }
        }

        /// <summary>
        /// After a boost, the ready screen opens with the storage technology as its context, and
        /// the learned event carries that technology's id.
        /// </summary>
        private void OnLearningBoostSuccess(Dictionary<string, object> data)
        {
            Close();
            UIManager.FlowScreen(ScreenType.TechnologyReady, Utils.WrapToContext(_storageTech), false);
            CommandsStreams.Main.OnNext("UserInfo.EventTechnologyLearned", _storageTech.Id);
        }

        /// <summary>
        /// Not-enough-money errors from learning or boosting are dropped silently; any other
        /// message is logged as an error.
        /// </summary>
        private void OnError(string errorMessage)
        {
            switch (errorMessage)
            {
                case "ERROR_STUDY_TECHNOLOGY_NOT_ENOUGH_MONEY":
                case "ERROR_ACCELERATE_TECHNOLOGY_NOT_ENOUGH_MONEY":
                    break;
                default:
                    Debug.LogError(errorMessage);
                    break;
            }
        }

        [UsedImplicitly]
        public void Close()
        {
            UIManager.CloseScreen(ScreenType.TechnologyInfo);
        }

        [UsedImplicitly]
        public void OnTerminalButtonClick()
        {
            // Closes first, then reopens the laboratory with true as its context, but only when
            // the screen came from the 3D canvas.
            Close();
            if (_openedFrom3dCanvas)
            {
                UIManager.OpenScreen(ScreenType.Laboratory, Utils.WrapToContext(true), true);
            }
        }

        private void UpdateAccelerateCostLabel()
        {
            // Runs every frame, but only while learning and while time remains. It writes the
            // remaining time to every timer and the boost cost to its label; at zero or less the
            // labels keep their last text.
            if (_tech.State.CurrentValue != ServerSide.UserInfo.Technology.StateE.Learning)
            {
                return;
            }

            TimeSpan timeLeft = _tech.StudyTime - TimeManager.Get().Now;
            if (timeLeft.TotalSeconds > 0)
            {
                Array.ForEach(_timers, item => item.text = timeLeft.ToGameString(false));
                _accelerateCostLabel.text = AdminInfo.GetTimeCost(timeLeft).ToString();
            }
        }

        private void OnTrackingChange(bool tracking)
        {
            // The animator receives the inverse of the tracking flag. The learn button's row is
            // centred while tracking and right-aligned otherwise.
            _animator.SetBool("isTracking", !tracking);

            HorizontalLayoutGroup layoutGroup = LearnButton.GetComponent<HorizontalLayoutGroup>();
            if (layoutGroup != null)
            {
                layoutGroup.childAlignment = tracking ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
            }
        }

        [UsedImplicitly]
        public void OnTrackingButtonClick()
        {
            TechnologyTrackingHelper.TrackTechnology(_tech.Id);
        }

        /// <summary>
        /// Numbers written to the animator's "ResearchState" parameter.
        /// </summary>
        private enum AnimatorResearchStateE
        {
            Default = 0,
            LearningInProgress = 1,
            NotAvailable = 2,
            Blocked = 3,
            ColliderInfo = 4,
            BlockedTech = 5
        }

        /// <summary>
        /// Numbers written to the animator's "SaleState" parameter.
        /// </summary>
        private enum AnimatorSaleStateE
        {
            NoSale = 0,
            SaleNotReady = 1,
            SaleReady = 2
        }
    }
}
