/*
 * Drives the production HUD widget from the user's production state. Start requests user info, and
 * Initialize then subscribes to state changes, completed items and the production screen closing;
 * each of these recomputes the state. OnProductionStateChanged sets the label, icon and timer text
 * and the animator. While a production state is current, Update counts down to the slot's end and
 * recomputes the state once time runs out. Subscriptions are released only on destroy, so they
 * stay live while the object is disabled.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common.Scheduler;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.WeaponProduction.ProductionHud
{
	public class ProductionHudController : MonoBehaviour
	{
		#pragma warning disable 0649
		[SerializeField] private ProductionHudAnimator _productionAnimator;
		[SerializeField] private Text _productionTimer;
		[SerializeField] private Image _productionIcon;
		[SerializeField] private Text _productionLabel;
		#pragma warning restore 0649

		readonly UnityBehavior<ProductionHudState> _productionState = new UnityBehavior<ProductionHudState>(
			ProductionHudState.Unknown);
				
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Cached by OnProductionStateChanged when a production state arrives, and read every frame
		/// by Update for the countdown.
		/// </summary>
		private ServerSide.UserInfoComponents.ProductionInfo.Slot _slotInProduction;
	
		private ServerData.Storage _storage;
		private UserInfo _userInfo;
		private bool _isInitialized;

		private const string NEW_PRODUCTION_KEY = "BaseWorkShopNewText";
		private const string DEFAULT_PRODUCTION_KEY = "BaseWorkShopDefaultText";
		private const string AWAITING_FOR_ACHIEVMENT = "LabResearchComplete";

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void Start()
		{
			// Setup waits for this user-info callback; Initialize sets _isInitialized only after
			// its first refresh.
			CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>)Initialize);
		}

		private void OnEnable()
		{
			// Before Initialize has run there is no user info, so the first enable relies on
			// Initialize's own refresh.
			if (_isInitialized)
			{
				// update production hud state, to the actual state
				_productionState.OnNext(ProductionHudState.Unknown);
				ForceUpdateProductionState();
			}
		}

		private void Initialize(UserInfo userInfo)
		{
			_userInfo = userInfo;
			_storage = ServerData.Storage.GetStorage();

			_subscriptions = new CompositeDisposable();

			_subscriptions.Add(_productionState.Subscribe(OnProductionStateChanged));

			// Any change to completed items, whatever the list command, triggers a full recompute.
			_subscriptions.Add(_userInfo.ProductionInfo.CompleteProducedItems.Subscribe((list, items) =>
			{
				ForceUpdateProductionState();
			}));

			_subscriptions.Add(CommandsStreams.Main.Subscribe("WeaponProductionScreen.EventScreenClosed", ForceUpdateProductionState));

			// Initial refresh so the HUD matches the current state before any event arrives.
			ForceUpdateProductionState();

			_isInitialized = true;
		}

		private void ForceUpdateProductionState()
		{
			// OnProductionStateChanged runs twice per refresh. Unknown matches none of its
			// branches but still reaches the animator, and then the real state is applied.
			_productionState.OnNext(ProductionHudState.Unknown);
			_productionState.OnNext(_userInfo.GetProductionState());
		}

		private void OnProductionStateChanged(ProductionHudState newState)
		{
			// when we have nothing - show default
			if (newState == ProductionHudState.Default)
			{
				_productionLabel.text = _storage.GetPhrase(DEFAULT_PRODUCTION_KEY);
			}

			// when have new weapon to produce - show it
			if (newState == ProductionHudState.HasNewProduction)
			{
				_productionLabel.text = _storage.GetPhrase(NEW_PRODUCTION_KEY);
			}

			// when have production - show it
			if (newState == ProductionHudState.HasUnreceivedArmorOrWeapon)
			{
				// Expects an unreceived item to exist whenever this state is reported. The icon
				// comes from that item, and the timer text shows the research-complete phrase.
				var item = _userInfo.GetFirstUnreceivedProducedItem(_storage);

				_productionIcon.sprite = item.LoadSprite();
				_productionTimer.text = _storage.GetPhrase(AWAITING_FOR_ACHIEVMENT);
			}

			//set icons
			if (newState.IsInProduction())
			{
				_slotInProduction = _userInfo.ProductionInfo.GetCurrentSlotInProduction();
				// An unknown item id only logs a warning and keeps the previous icon.
				if (_storage.Items.ContainsKey(_slotInProduction.ItemId))
				{
					var itemInProduction = _storage.Items[_slotInProduction.ItemId];
					_productionIcon.sprite = itemInProduction.LoadSprite();
				}
				else
				{
					Debug.LogWarning("Cant find Item that currently in production - Id = " + _slotInProduction.ItemId);
				}
			}
			ModifyProductionAnimatorState(newState);
		}

		/// <summary>
		/// Animator has one of 2 similar bugs, trigger can't jump two or more times animations in same frames.
		/// Bag with animtor hash updating is real shit 
		/// </summary>
		private void ModifyProductionAnimatorState(ProductionHudState newState)
		{
			_productionAnimator.SetState(newState);
			// The same state is applied again one frame later through the scheduler. For a
			// production state this fires the start trigger a second time as well.
			var nextFrameAction = ScheduledActionFactory.CreateNextFrameAction(() =>
			{
				_productionAnimator.SetState(newState);
			});
			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", nextFrameAction);
		}

		private void Update()
		{
			var timeManager = ServerSide.UserInfoComponents.TimeManager.Get();

			// No countdown until server time is valid.
			if (!timeManager.IsValidDate.CurrentValue)
				return;

			if (_productionState.CurrentValue.IsInProduction())
			{
				var now = timeManager.Now;
				// Time left in the slot, e.g. an EndTime of 12:05:00 with Now at 12:04:30 gives 30
				// seconds.
				var timeSpan = _slotInProduction.EndTime - now;
				_productionTimer.text = timeSpan.ToGameString(false);
				// At zero or below, the state is recomputed from user info.
				if (timeSpan.TotalSeconds <= 0)
				{
					_productionState.OnNext(ProductionHudState.Unknown);
					ForceUpdateProductionState();
				}
			}
		}
	}
}
