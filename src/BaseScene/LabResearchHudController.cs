/*
 * Shows the player's research status on a lab HUD panel. OnEnable subscribes to research and
 * back-navigation commands and fetches storage and user info once. It then builds a state
 * controller from the inspector references. UpdateState picks exactly one display state by a fixed
 * priority, and Update refreshes the countdown every frame while a technology is being studied.
 * The tracking branch holds one extra subscription on resource sufficiency, which is disposed
 * before every re-evaluation and on disable.
 */
using System.Linq;
using Assets.Scripts.Common;
using UI.Screens;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace BaseScene
{
	public class LabResearchHudController : MonoBehaviour
	{
		#region Inspector

		[SerializeField]
		private Text _contentSizeText;
		[SerializeField]
		private Text _researchProgressText;
		[SerializeField]
		private Image _researchProgressIcon;
		[SerializeField]
		private Image _notificationIcon;
		[SerializeField]
		private Text _newResearchesText;
		[SerializeField]
		private Common.LegacyAnimator.LegacyAnimator _animator;
		[SerializeField]
		private TechnologyLabFxController _labFxController;
		[SerializeField]
		private RectTransform _background;
		[SerializeField]
		private RectTransform _borders;
		[SerializeField]
		private ResourcePriceItemsController _resourcePriceItemsController;

		#endregion

		/// <summary>
		/// Created in OnEnable and disposed in OnDisable, so command handlers only run while the
		/// panel is active.
		/// </summary>
		private CompositeDisposable _subscriptions;

		/// <summary>
		/// Storage and user info stay cached across enable cycles and are only assigned when an
		/// auth server exists.
		/// </summary>
		private ServerData.Storage _storage;
		private ServerSide.UserInfo _userInfo;

		/// <summary>
		/// Set only by the in-progress branch of UpdateState; while it is null, UpdateTimer does
		/// nothing.
		/// </summary>
		private ServerSide.UserInfo.Technology _studyingTech;

		/// <summary>
		/// Lives only while the tracking branch is selected; ClearResourcesSubscription disposes
		/// it.
		/// </summary>
		private System.IDisposable _hasEnoughResourcesSubscription;

		private TechnologiesTerminalStateController _stateController;

		void OnEnable()
		{
			_subscriptions = new Yarx.CompositeDisposable();
			// The command payloads are ignored: every event just re-runs the full state
			// evaluation.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<int>("TechnologyInfoScreen.EventTechLearningStart", techId => { UpdateState(); }));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<int>("TechnologyTrackingHelper.EventTechTrackingSet", techId => { UpdateState(); }));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<int>("TechnologyLearnController.EventTechnologyReadyForRecieve", techId => { UpdateState(); }));
			_subscriptions.Add(CommandsStreams.Main.Subscribe("UIManager.back", UpdateState));

			// If no auth server exists yet, storage stays null, UpdateState returns early, and the
			// fetch is retried on the next enable.
			if (_storage == null)
			{
				var auth = ServerSide.AuthServer.Get();
				if (auth != null)
				{
					_storage = ServerData.Storage.GetStorage();
					_userInfo = auth.UserInfo.CurrentValue;
				}
			}

			// Rebuilt on every enable because OnDisable drops it.
			_stateController = new TechnologiesTerminalStateController(
				new TechnologiesTerminalStateController.StateContext(
					_animator,
					_newResearchesText,
					_storage,
					_background,
					_borders
				),
				new TechnologiesTerminalStateController.CommonContext(
					_notificationIcon.gameObject,
					_researchProgressIcon.gameObject,
					_labFxController
				)
			);

			// UpdateState runs first so that _studyingTech is already chosen when the first timer
			// text is written.
			UpdateState();
			UpdateTimer();
		}

		void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			ClearResourcesSubscription();
			_stateController = null;
		}

		void Update()
		{
			UpdateTimer();
		}

		private void UpdateTimer()
		{
			if (_studyingTech == null)
				return;

			// StudyTime is treated as the finish moment; for example, StudyTime 12:10 with Now
			// 12:05 leaves five minutes.
			var remainingTime = _studyingTech.StudyTime - ServerSide.UserInfoComponents.TimeManager.Get().Now;

			// Once the time has run out the label keeps its last text until a state change
			// replaces the view.
			if (remainingTime.TotalSeconds > 0)
			{
				SetText(_researchProgressText, remainingTime.ToGameString(shortFormat: false));
			}
		}

		private void UpdateState()
		{
			// Cleared first so the countdown stops unless the in-progress branch picks a
			// technology again.
			_studyingTech = null;

			if (_storage == null)
				return;

			// Maps each learning state to the id of one technology in that state. A later
			// technology overwrites an earlier one, so if ids 3 and 7 are both in progress, 7 is
			// the one kept.
			var techStates = new System.Collections.Generic.Dictionary<ServerData.Technology.LearningStateE, int>();
			foreach (var userTech in _userInfo.Technologies)
			{
				var state = userTech.StorageTech.LearningState.CurrentValue;
				techStates[state] = userTech.Id;
			}

			// Any previous resource subscription must go before the tracking branch may create a
			// new one.
			ClearResourcesSubscription();

			// Priority order: complete, then in progress, then unvisited, then unvisited discount,
			// then tracking, then all learned, and otherwise none available.
			if (techStates.ContainsKey(ServerData.Technology.LearningStateE.LearningComplete))
			{
				_stateController.SetState(_stateController.ResearchComplete);
				var techId = techStates[ServerData.Technology.LearningStateE.LearningComplete];
				SetIcon(_storage.Technologys[techId]);

			}
			else if (techStates.ContainsKey(ServerData.Technology.LearningStateE.LearningInProgress))
			{
				_stateController.SetState(_stateController.ResearchInProcess);
				var techId = techStates[ServerData.Technology.LearningStateE.LearningInProgress];
				SetIcon(_storage.Technologys[techId]);

				// First cannot fail here, because techId was taken from this same list.
				_studyingTech = _userInfo.Technologies.First(userTech => userTech.Id == techId);
			}
			else if (techStates.ContainsKey(ServerData.Technology.LearningStateE.Unvisited))
			{
				_stateController.SetState(_stateController.NewTechnologyAvailable);
			}
			else if (_userInfo.HasTechUnvisitedDiscount())
			{
				_stateController.SetState(_stateController.DiscountAvailable);
			}
			else if (TechnologyTrackingHelper.HasTrackingTechnology(_userInfo))
			{
				var tracking = TechnologyTrackingHelper.GetCurrentTrackingTechnology(_userInfo);

				// A discount of 0 is passed when the tracked technology has none.
				var discount = tracking.HasDiscount ? _storage.EconomicSettings.TechnologyDiscount : 0;
				var trackingTechnologyPriceList = ServerSide.UserInfo.MoneyCount.CreateFromServerMoneyCounts(tracking.StorageTech.Price, discount);

				var hasResources = ResourcePriceItemsController.HasAllResources(_userInfo, trackingTechnologyPriceList);

				SetIcon(tracking.StorageTech);

				// States switch later, each time the resource observable emits, between
				// EnoughResources and NotEnoughResources.
				_hasEnoughResourcesSubscription = hasResources.Subscribe(isEnoughResources =>
				{
					_stateController.SetState(isEnoughResources ? _stateController.EnoughResources : _stateController.NotEnoughResources);
				});

				// The price view gets the same price list and observable, so it matches the state
				// shown.
				_resourcePriceItemsController.Initialize(trackingTechnologyPriceList, hasResources);
			}
			else if (_userInfo.Technologies.Where(t => t.StorageTech.LearningState.CurrentValue != ServerData.Technology.LearningStateE.NotVisible).All(t => t.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.Learned))
			{
				_stateController.SetState(_stateController.ResearchedAll);
			}
			else
			{
				_stateController.SetState(_stateController.NoAvailableTechnologies);
			}
		}

		private void SetIcon(ServerData.Technology storageTechnology)
		{
			_researchProgressIcon.sprite = Tools.AtlasManager.Load(storageTechnology.Picture);
		}

		private void SetText(Text label, string text)
		{
			label.text = text;
			// Every timer text also goes to _contentSizeText, so the two labels always match.
			_contentSizeText.text = text;
		}

		private void ClearResourcesSubscription()
		{
			Utils.DisposeAndSetNull(ref _hasEnoughResourcesSubscription);
		}
	}
}
