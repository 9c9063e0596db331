/*
 * Shows one technology as an item in the list. Init or ShowTechnologyInformation fills in the
 * title and pictures, then subscribes to the technology's learning state and the user's tracking
 * flag. Each change becomes integer and bool parameters on the item's Animator. The "State"
 * integer normally comes from a fixed table, but when the technology has discount targets the
 * discount logic can set it first and skip the table. While learning is in progress, Update
 * redraws the remaining time every frame, and a click sends the technology on the main command
 * stream.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.TechnologiesList
{
    public class TechnologyInList : MonoBehaviour
    {
        private const string ANIMATOR_KEY = "State";
        private const string DISCOUNT_PROGRESS_KEY = "TechSaleProgressNumbers";
        private const string COMPLETED_DISCOUNT_KEY = "TechListStateSale";
        /// <summary>
        /// Animator values for the "State" parameter. Any state not listed here falls back to 6 in
        /// OnLearningStateChange, for example Visited or LearningComplete.
        /// </summary>
        private readonly Dictionary<ServerData.Technology.LearningStateE, int> _animatorSettings =
            new Dictionary<ServerData.Technology.LearningStateE, int>
            {
                {ServerData.Technology.LearningStateE.Unvisited, 0},
                {ServerData.Technology.LearningStateE.Blocked, 2},
                {ServerData.Technology.LearningStateE.Announced, 4},
                {ServerData.Technology.LearningStateE.Received, 3},
                {ServerData.Technology.LearningStateE.LearningInProgress, 8}
            };
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Image _additionalIcon;
        [SerializeField]
        private Text _announcedText;
        [SerializeField]
        private Text _discountText;
        [SerializeField]
        private Text _timerText;
        [SerializeField]
        private Text[] _completedDiscountLabels;
        private ServerData.Technology _technology;
        private Yarx.CompositeDisposable _subscriptions;
        private ServerSide.UserInfo.Technology _userTechnology;
        private ServerSide.UserInfo _userInfo;
        private ServerData.Storage _storage;
        private Animator _animator;
        /// <summary>
        /// When true, OnEnable subscribes to nothing, so the item keeps the look it had when it was
        /// filled.
        /// </summary>
        private bool _wasOpenedFromCollider;
        private TutorialButton _tutorButton;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // A new container is created even when nothing gets subscribed, so OnDisable always
            // has something to dispose.
            _subscriptions = new Yarx.CompositeDisposable();
            if (_technology == null || _wasOpenedFromCollider)
            {
                return;
            }
            _subscriptions.Add(_technology.LearningState.Subscribe(OnLearningStateChange));
            _subscriptions.Add(_userTechnology.Tracking.Subscribe(OnTrackingChange));
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Disposing first drops the handlers bound to the previous technology before subscribing
        /// again for the current one.
        /// </summary>
        private void UpdateSubscriptions()
        {
            OnDisable();
            OnEnable();
        }

        private void Update()
        {
            if (_technology != null)
            {
                if (_technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.LearningInProgress)
                {
                    // Remaining time is StudyTime minus the game clock. Once it reaches zero or
                    // less, the label keeps its last text.
                    TimeSpan delta = _userTechnology.StudyTime - TimeManager.Get().Now;
                    if (delta.TotalSeconds > 0)
                    {
                        _timerText.text = delta.ToGameString(false);
                    }
                }
            }
        }

        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext("TechnologiesScreen.ShowTechInfo", _technology);
        }

        /// <summary>
        /// _userTechnology must be set before ShowTechnologyInformation, because the resubscription
        /// there reads its Tracking stream. _storage must be set too, because the discount handlers
        /// read it.
        /// </summary>
        public void Init(ServerSide.UserInfo.Technology userTechnology)
        {
            _userInfo = ServerSide.UserInfo.GetUserInfo();
            _storage = ServerData.Storage.GetStorage();
            _userTechnology = userTechnology;

            ShowTechnologyInformation(userTechnology.StorageTech, false);

            _tutorButton = GetComponent<TutorialButton>();
            if (_tutorButton != null)
            {
                // The tutorial identifier includes the technology id so each list item can be
                // addressed on its own. The story controller is then told to refresh its interface
                // map.
                _tutorButton
                    .Identifier = "TechnologyItemInList_" + userTechnology.StorageTech.Id;
                CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
            }

            // A zero-length animator step applies the parameters set so far straight away.
            _animator.Update(0.0f);
        }


        /// <summary>
        /// Can be called on its own to point the item at another technology. An empty
        /// AdditionalPicture hides the extra icon, and the subscriptions are rebuilt for the new
        /// technology.
        /// </summary>
        public void ShowTechnologyInformation(ServerData.Technology technology, bool wasOpenedFromCollider)
        {
            _wasOpenedFromCollider = wasOpenedFromCollider;
            _technology = technology;
            _description.text = technology.Title;
            _image.sprite = AtlasManager.Load(technology.Picture);
            _additionalIcon.enabled = !string.IsNullOrEmpty(technology.AdditionalPicture);
            _additionalIcon.sprite = Resources.Load<Sprite>(technology.AdditionalPicture);
            UpdateSubscriptions();
        }

        /// <summary>
        /// Writes the "State" parameter directly, bypassing both the table and the discount logic.
        /// A later learning-state change overwrites it.
        /// </summary>
        public void SetState(TechnologyInListAnimatorState state)
        {
            _animator.SetInteger(ANIMATOR_KEY, (int)state);
        }

        private void OnLearningStateChange(ServerData.Technology.LearningStateE state)
        {
            if (_technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Announced)
            {
                UpdateAnnouncedLabel();
            }
            // isRoot is true only for a root technology whose state is not blocked.
            _animator.SetBool("isRoot", _technology.RootTechnology && !state.IsBlocked());

            // When the discount logic has set the state it returns true, and the method stops so
            // the table value does not overwrite it.
            bool useDiscountAnimation = _userTechnology.StorageTech.DiscountTargets.Count > 0;
            if (useDiscountAnimation)
            {
                bool discountStateUpdated = UpdateDiscountAnimator();
                if (discountStateUpdated)
                {
                    return;
                }
            }
            int key = _animatorSettings.ContainsKey(state) ? _animatorSettings[state] : 6;
            _animator.SetInteger(ANIMATOR_KEY, key);
        }

        private bool UpdateDiscountAnimator()
        {
            // Only the first discount target is checked. Example: with a target value of 10, a
            // statistic of 7 and no discount yet, the discount is not unlocked. If the technology
            // is Visited, the state becomes VisitedWithDisount and the progress phrase is
            // formatted with 7 and 10. In every other case the method returns false and the table
            // decides.
            var target = _userTechnology.StorageTech.DiscountTargets[0];
            int targetValue = target.GetValue();
            int currentValue = _userTechnology.GetStatisticValue(target.GetStatisticId());
            bool isDiscountUnlocked = _userTechnology.HasDiscount || currentValue >= targetValue;
            if (isDiscountUnlocked)
            {
                return UpdateCompletedDiscountAnimator();
            }
            else if (_technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Visited)
            {
                _animator.SetInteger(ANIMATOR_KEY, (int)TechnologyInListAnimatorState.VisitedWithDisount);
                
                var phrase = _storage.GetPhrase(DISCOUNT_PROGRESS_KEY).F(currentValue, targetValue);
                _discountText.text = phrase;
                return true;
            }
            return false;
        }

        private bool UpdateCompletedDiscountAnimator()
        {
            // Completed-discount looks apply only in Unvisited, Visited or VisitedDiscount. Any
            // other state returns false so the table lookup runs.
            bool shouldActionCompletedAnimation = 
                _technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Unvisited ||
                _technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.Visited ||
                _technology.LearningState.CurrentValue == ServerData.Technology.LearningStateE.VisitedDiscount;

            if (!shouldActionCompletedAnimation)
            {
                return false;
            }

            bool isTechnologyViewerWithDiscount = _technology.LearningState.CurrentValue ==
                                                  ServerData.Technology.LearningStateE.VisitedDiscount;

            var actionState = isTechnologyViewerWithDiscount ? TechnologyInListAnimatorState.VisitedWithCompletedDiscount
                : TechnologyInListAnimatorState.UnvisitedWithCompletedDiscount;
            _animator.SetInteger(ANIMATOR_KEY, (int)actionState);
            
            // Every completed-discount label gets the same phrase, formatted with the discount
            // percent from the economic settings.
            var phrase = _storage.GetPhrase(COMPLETED_DISCOUNT_KEY)
                .F(_storage.EconomicSettings.TechnologyDiscount);
            foreach (var label in _completedDiscountLabels)
            {
                label.text = phrase;
            }
            return true;
        }

        private void UpdateAnnouncedLabel()
        {
            // Announced items show the level at which the technology unlocks.
            int userLevel = _technology.UnlockLevel;
            _announcedText.text = userLevel.ToString();
        }
        
        private void OnTrackingChange(bool isTracking)
        {
            // The tracking highlight needs both the tracking flag and the helper's check that this
            // technology can be tracked.
            _animator.SetBool("isTracking", isTracking && TechnologyTrackingHelper.CanBeTracked(_userTechnology));
        }
    }
}
