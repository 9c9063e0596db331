/*
 * Drives the chest screen. It shows a chest's possible drops as a scrolling list, loads the chest
 * model and plays the opening and reward animations through Animator integer parameters.
 * InitWithContext reads the ChestScreenContext and subscribes to command-stream events. In view
 * mode it then shows the full drop list; otherwise it requests the chest model and waits for
 * rewards. OnReceiveRewards and OnChestItemShown may arrive in either order: each sets its own
 * flag, and whichever runs second chooses the reward state. Buy buttons call BuyChestHelper,
 * StoreItem or the video controller and stay locked until that call's callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common.AnimationUtils;
using Common.Scheduler;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.FightPrepare.Coop.Shop;
using UI.Screens.Common;
using UIExtension;
using UIExtension.Controllers;
using UIExtension.Mono;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Random = UnityEngine.Random;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.Chests
{
	[UiScreen(Type = ScreenType.ChestScreen)]
	public class ChestScreen : VirtualList, IInitWithContext
	{
		/// <summary>
		/// SetRewardState sends the underlying values 0 to 5 to the animator's RewardState integer,
		/// so reordering these members changes the value each state produces.
		/// </summary>
		public enum RewardState
		{
			NoRewardsActive,
			ShowRewardsList,
			ShowFlyingRewards,
			TransitionToList,
			ShowListWithOneReward,
			ShowExtraPremiumChests
		}

		/// <summary>
		/// Explicit values starting at 1 go to the animator's ChestState integer; BuyResult is set
		/// from the chest loader's completion callback outside view mode.
		/// </summary>
		public enum ChestState
		{
			Default = 1,
			Video = 2,
			BuyResult = 3,
		}
		
		/// <summary>
		/// Explicit values for the button animator's CitadelChestState. InitVisual forces Reward
		/// for citadel or coop chests outside view mode; otherwise UpdateCitadelView uses the
		/// context's value.
		/// </summary>
		public enum CitadelState
		{
			NotExclusive = 0,
			Exclusive = 1,
			Bought = 2,
			Blocked = 3,
			Reward = 4,
		}

		/// <summary>
		/// Chosen by GetChestType and sent as an integer from 0 to the button animator's ChestType
		/// parameter.
		/// </summary>
		public enum ChestType
		{
			Video,
			Regular,
			CitadelOrCoop,
			EventChest
		}
		
		/// <summary>
		/// Supplies PopupItemShower rows to VirtualList. The one-argument constructor lists every
		/// drop the player can get, sorted by each storage entry's Order. The three-argument
		/// constructor takes the supplied reward items and may append fake premium extras picked at
		/// random by drop chance.
		/// </summary>
		public sealed class ChestItemsAdapter : IAdapter
		{
			private readonly List<PopupItemShower> _items = new List<PopupItemShower>();
			private readonly UserInfo _userInfo;
			private readonly Storage _storage;
			private readonly RestrictionChecker _restrictionChecker;
			private readonly IPopupItemFactory _factory;

			/// <summary>
			/// Shared setup for both public constructors: the user info, storage, factory and
			/// restriction checker used to build items.
			/// </summary>
			private ChestItemsAdapter()
			{
				_userInfo = UserInfo.GetUserInfo();
				_storage = Storage.GetStorage();
				_factory = new PopupItemFactory(ScreenType.ChestScreen);
				_restrictionChecker = new RestrictionChecker(_userInfo);
			}
			
			public ChestItemsAdapter(UserInfoComponents.ChestInfo chestInfo, List<PopupItemShower> items, bool hasExtraItems) : this()
			{
				// Replaces the empty initial list with the caller's list, so extras appended below
				// are added to that same list object.
				_items = items;
				// Weights are built with withOrders false, so each value is a drop chance rather
				// than a display order, which AddRandomExtraItems treats as a percentage.
				if(hasExtraItems) AddRandomExtraItems(GetItemWithPriority(chestInfo, false));
			}

			public ChestItemsAdapter(UserInfoComponents.ChestInfo chestInfo) : this()
			{		
				var itemWithPriority = GetItemWithPriority(chestInfo);
				
				// Ascending by Order. OrderBy is stable, so equal orders keep insertion order,
				// with super queue items first.
				_items.AddRange(itemWithPriority.OrderBy(pair => pair.Value).Select(pair => pair.Key).ToList());
			}

			/// <summary>
			/// Fills one dictionary keyed by shower object, super queue first and then normal
			/// queue. Both calls pass the normal queue length as the reference length and share the
			/// same super-roll settings; they differ only in the isNormal flag and in the queue's
			/// own groups and length.
			/// </summary>
			private Dictionary<PopupItemShower, float> GetItemWithPriority(UserInfoComponents.ChestInfo chestInfo, bool withOrders = true)
			{
				var itemsChancePairs = new Dictionary<PopupItemShower, float>();
				var superGroupItems = chestInfo.Chest.QueueSuper.Groups.Cast<ServerData.Chests.IGroupItem>();
				var superChestQueueLength = chestInfo.Chest.QueueSuper.Length;
				var rollGroups = chestInfo.Chest.QueueNormal.Groups.Cast<ServerData.Chests.IGroupItem>();
				var rollChestQueueLength = chestInfo.Chest.QueueNormal.Length;
				
				AddAllItemsFromQueue(superGroupItems, superChestQueueLength, rollChestQueueLength, false, 
					chestInfo.Chest.RollSuperQueue, chestInfo.Chest.RollSuperQueueCnt, itemsChancePairs, withOrders);
				AddAllItemsFromQueue(rollGroups, rollChestQueueLength, rollChestQueueLength, true, 
					chestInfo.Chest.RollSuperQueue, chestInfo.Chest.RollSuperQueueCnt, itemsChancePairs, withOrders);
			
				return itemsChancePairs;
			}

			/// <summary>
			/// Picks ChestBonus-count items by weighted roulette. A roll in 0..100 is reduced by
			/// each item's chance, in dictionary enumeration order, until it falls at or below one
			/// of them. Example: chances 30, 50, 20 and a roll of 65 skip the first (35 left) and
			/// take the second, because 35 &lt;= 50.
			/// </summary>
			private void AddRandomExtraItems(Dictionary<PopupItemShower, float> itemsWithPriority)
			{
				// Reseeds Unity's shared global generator from the clock's tick count, truncated
				// to int.
				Random.InitState((int) DateTime.Now.Ticks);
				// Only the first ChestBonus entry is read; First throws if the list is empty.
				var count = _storage.PremiumSettings.ChestBonus.First().Count;

				for (var i = 0; i < count; i++)
				{
					var randomChance = Random.value * 100;
					
					var itemIndex = 0;
					foreach (var itemPair in itemsWithPriority)
					{
						// The last-index check guarantees one pick per iteration even when the
						// chances sum to less than the roll.
						if (randomChance <= itemPair.Value || itemIndex == itemsWithPriority.Count - 1)
						{
							// Marks the pick at index count / 2 as the middle one; with a count of
							// 5 or 4 that is i == 2.
							var isMidItem = i == count / 2;
							var extraItem = itemPair.Key.AsRewardState(PopupItemView.RewardState.NotActive, isMidItem)
								.AsRewardedByFakePremiumItem();  //да, именно так, просто AsRewardedByPremiumItem ставить нельзя тогда не будет "закрытых" итемов честов
							_items.Add(extraItem);
							break;
						}

						randomChance -= itemPair.Value;
						itemIndex++;
					}
				}
			}

			/// <summary>
			/// For each group in the queue, scans all storage chest items and keeps those in that
			/// group whose level range holds the player's level and whose restrictions pass. If an
			/// entry sets more than one of ItemId, MoneyType and Bonus, the later branch overwrites
			/// the earlier result. The stored value is the entry's Order when withOrders is true,
			/// otherwise its computed drop chance.
			/// </summary>
			private void AddAllItemsFromQueue(IEnumerable<ServerData.Chests.IGroupItem> groupItems, int queueLength, int normalQueueLength,
				bool isNormal, ServerData.Chests.RollEvery superChance, ServerData.Chests.RollEverySuper superRewardsCount,
				Dictionary<PopupItemShower, float> itemsToShow, bool withOrders = true)
			{
				// The group equal to the last one is flagged isLast for the chance calculation;
				// Last throws on an empty queue.
				var lastGroupItem = groupItems.Last();
				var level = _userInfo.Level.CurrentValue;
				
				foreach (var groupItem in groupItems)
				{
					var isLast = groupItem == lastGroupItem;
					
					foreach (var chestItemPair in _storage.ChestItems)
					{
						// Both level bounds are inclusive.
						var isSatisfiedByLevel = chestItemPair.Value.LevelMin <= level && level <= chestItemPair.Value.LevelMax;
						if (!isSatisfiedByLevel) continue;
						if (chestItemPair.Value.Group != groupItem.Id) continue;
						if(!_restrictionChecker.IsSatisfied(chestItemPair.Value.Restrictions)) continue;

						var dropChance = ChestChanceHelper.GetDropChance(_restrictionChecker, groupItems, groupItem, chestItemPair.Value, superChance, superRewardsCount, queueLength, normalQueueLength, isNormal, isLast);
						PopupItemShower result = null;

						if (chestItemPair.Value.ItemId != null)
						{
							var item = new UserInfoComponents.ItemInfo(chestItemPair.Value.ItemId, chestItemPair.Value.Count);
							// A piece takes the title of the recipe result it belongs to; see
							// GetItemName.
							var name = GetItemName(item);
							result = _factory.CreateItem(item).AsChestItem(dropChance, chestItemPair.Value.IsExclusive, name);
						}

						if (chestItemPair.Value.MoneyType != null)
						{
							var moneyType = chestItemPair.Value.MoneyType;
							var money = new Money.MoneyStruct(_storage, moneyType.Code, chestItemPair.Value.Count);
							var name = money.MoneyType.Title.ToUpper();
							
							result = _factory.CreateItem(money).AsChestItem(dropChance, chestItemPair.Value.IsExclusive, name);
						}

						if (chestItemPair.Value.Bonus != null)
						{
							// Only the first bonus entry is shown, titled with the premium bank
							// phrase.
							var item = chestItemPair.Value.Bonus.FirstOrDefault();
							if (item != null)
							{
								result = _factory.CreateItem(item.Data).AsChestItem(dropChance, chestItemPair.Value.IsExclusive, _storage.GetPhrase("Bank_PremiumTitle"));
							}
						}

						// Entries that produce no shower are left out.
						if (result != null)
							itemsToShow.Add(result, withOrders ? chestItemPair.Value.Order: dropChance);
					}
				}
			}

			/// <summary>
			/// A non-piece item uses its own title. A piece uses the outcome title of the first
			/// recipe listing its item id, or an empty string if no recipe does.
			/// </summary>
			private string GetItemName(UserInfoComponents.ItemInfo item)
			{
				if (!item.Item.TypeIsPiece())
				{
					return item.Item.Title.ToUpper();
				}
				
				var recipe = _storage.ItemRecipes.Values.FirstOrDefault(someRecipe => someRecipe.Items.Any(piece => piece.Key.Id == item.Item.Id));
				return recipe != null ? recipe.OutcomeItem.Title.ToUpper() : string.Empty;
			}

			public int GetCount()
			{
				return _items.Count;
			}

			public object GetItem(int index)
			{
				return _items[index];
			}

			/// <summary>
			/// The as cast yields null for any other type, so such input finds no match and gives
			/// -1.
			/// </summary>
			public int GetIndex(object item)
			{
				return _items.IndexOf(item as PopupItemShower);
			}
		}

		/// <summary>
		/// Command-stream event carrying the opened chest's BonusLogInfo; handled by
		/// OnReceiveRewards.
		/// </summary>
		public const string EVENT_RECEIVED_REWARDS = "ChestScreen.OnRewardsReceived";
		/// <summary>
		/// Hashed once so that SetRewardState does not hash the string on every call.
		/// </summary>
		private static readonly int _rewardStateHash = Animator.StringToHash("RewardState");
		/// <summary>
		/// Number of chests in the x10 purchase, and the multiplier for its displayed price.
		/// </summary>
		private const int ChestsPackCount = 10;

#pragma warning disable 649
		[SerializeField] private Text _title;
		[SerializeField] private Text[] _remainsTime;
		[SerializeField] private Text[] _remainsTimeTexts;
		[SerializeField] private SetPhrase[] _premiumExtraLabels;
		[SerializeField] private AnimatorWrapper _buttonsAnimator;
		[SerializeField] private FlyingRewardsController _flyingRewards;
		[SerializeField] private Animator _animator;
		[SerializeField] private ResourceItem _buyPrice;
		[SerializeField] private ResourceItem _buyX10Price;
		[SerializeField] private RawImage _chestImage;
		[SerializeField] private ScrollRectSnap _scrollRect;
		[SerializeField] private ResourceItem _citadelResourceItem;
		[SerializeField] private Text _requiredWave;
		[SerializeField] private Text _citadelChestCount;
		[SerializeField] private Text _openSoloLabel;
		[SerializeField] private Text _openMultLabel;
		[SerializeField] private Text _openSoloButtonCooldownValue;
		[SerializeField] private Text _openMultButtonPrice;
#pragma warning restore 649

		/// <summary>
		/// Holds every command-stream subscription and the scheduled availability action; disposed
		/// on re-subscribe and in OnDisable.
		/// </summary>
		private CompositeDisposable _subscriptions;
		private ChestScreenContext _chestContext;
		private RestrictionChecker _restrictionChecker;
		private readonly IPopupItemFactory _factory = new PopupItemFactory(ScreenType.ChestScreen);

		/// <summary>
		/// Set by OnReceiveRewards; together with _chestShown it decides which of the two events
		/// chooses the reward state.
		/// </summary>
		private bool _rewardsReceived;
		private bool _chestShown;
		private BonusLogInfo _rewards;
		private UnityEngine.Events.UnityAction _citadelBuyAction;
		private Storage _storage;
		/// <summary>
		/// Chest availability captured at init or at a single purchase; CanShowExtraChests uses it
		/// as one of its conditions.
		/// </summary>
		private bool _wasAvailable;
		/// <summary>
		/// Set when the UI manager hides this screen, so that the next InitWithContext restores the
		/// reward view instead of starting over.
		/// </summary>
		private bool _wasHidden;
		/// <summary>
		/// Last state sent to the animator, kept so it can be replayed after the screen is shown
		/// again.
		/// </summary>
		private ChestState _chestState;

		private UserInfo _userInfo;
		private UserInfo UserInfo
		{
			// Fetched on first access and cached.
			get { return _userInfo ?? (_userInfo = UserInfo.GetUserInfo()); }
		}
		
		private ListItemsMovement _movement;

		public ListItemsMovement Movement
		{
			// Unity's overloaded bool check also treats a destroyed component as missing, so it is
			// fetched again.
			get { return _movement ? _movement : _movement = GetComponent<ListItemsMovement>(); }
		}

		/// <summary>
		/// Runs on each open and, in view mode, on every chest update. Subscribing comes first so
		/// that reward events are handled. When the screen was hidden and rewards already arrived,
		/// it replays the chest state, marks the chest shown and skips to the list. Otherwise it
		/// clears both flags and builds the screen from scratch.
		/// </summary>
		public void InitWithContext(object context)
		{
			_storage = Storage.GetStorage();
			_chestContext = context.GetFromContext<ChestScreenContext>();
			_wasAvailable = _chestContext.Available;
			
			Subscribe();
			
			if (_wasHidden)      //синхронные действия в этом случае запрещены
			{
				_wasHidden = false;
				if (_rewardsReceived)
				{
					SetChestState(_chestState);
					OnChestItemShown();
					SkipShowingFlyingRewards();
					return;
				}
			}
			
			// With these flags cleared, rewards stored before this point are ignored by
			// OnChestItemShown until a new reward event arrives.
			_chestShown = _rewardsReceived = false;
			
			if (_restrictionChecker == null) _restrictionChecker = new RestrictionChecker(UserInfo);
			
			InitLabels();
			InitVisual();
			
			StartCoroutine(RecalculateAndShowItems());
		}

		private void InitLabels()
		{
			_title.text = _chestContext.Chest.Chest.Title.ToUpper();
			// Paid chests show no cooldown text; for free chests Update fills it.
			if (!_chestContext.Chest.IsFree)
			{
				foreach (var remainsText in _remainsTime)
				{
					remainsText.text = string.Empty;
				}
			}

			foreach (var label in _premiumExtraLabels)
			{
				// Each label is filled with the premium bonus chest count.
				label.UpdatePhrase(_storage.PremiumSettings.ChestBonus.First().Count);
			}
		}

		private void InitVisual()
		{
			// View mode previews the drop list and buy buttons without opening the chest.
			// Otherwise the chest model is loaded for opening, and the list is filled only once
			// rewards arrive.
			if (_chestContext.ViewMode)
			{
				var isVideoChest = _chestContext.Chest.Chest.OpenByEvent == ServerData.Chests.OpenByEventE.video;
				SetChestState(isVideoChest ? ChestState.Video : ChestState.Default);
				SetRewardState(RewardState.ShowRewardsList);
				ResetScrollRect();
				SetAdapter(new ChestItemsAdapter(_chestContext.Chest));
				ShowAllItemsInList();
				ShowBuyButtons();
				UpdateCitadelView(_chestContext.CitadelContext);
			}
			else
			{
				if (IsCitadelChest() || IsCoopShopChest())
				{
					_buttonsAnimator.SetInteger("ChestType", (int)ChestType.CitadelOrCoop);
					_buttonsAnimator.SetInteger("CitadelChestState", (int)CitadelState.Reward);
				}
				PrepareChestModel();
			}
		}

		private void PrepareChestModel()
		{
			// Runs when the loader reports completion and switches the animator to the buy-result
			// state.
			Action onComplete = () =>
			{
				SetChestState(ChestState.BuyResult);
			};
			
			CommandsStreams.Main.OnNext("ChestLoader.EVENT_LOAD_CHEST", _chestContext.Chest.Chest, onComplete);
		}

		private void SetChestState(ChestState state)
		{
			_chestState = state;
			_animator.SetInteger("ChestState", (int)state);
		}

		private void UpdateCitadelView(CitadelChestContext citadelContext)
		{
			// Without a citadel context the citadel widgets are left untouched.
			if (citadelContext == null) return;
			
			var state = citadelContext.CitadelState;
			_buttonsAnimator.SetInteger("CitadelChestState", (int)state);
			_citadelResourceItem.Initialize(citadelContext.MoneyCode, citadelContext.MoneyCount);	
			_requiredWave.text = citadelContext.BlockedWave.ToString();
			_citadelChestCount.text = "x" + citadelContext.Count;
		}
		
		[UsedImplicitly]
		public void OnBuyCitadelChest()
		{
			var citadelContext = _chestContext.CitadelContext;
			
			if (citadelContext == null) return;
			// Returns without buying when the player cannot afford the price of one unit.
			if (!UserInfo.CheckEnoughMoney(StoreItem.GetPrice(citadelContext.StoreItem, 1), false))
				return;

			// The buttons stay locked until the buy command's callback unlocks them.
			LockButtons(true);
			StoreItem.SendBuyCommand(citadelContext.StoreId, citadelContext.StoreItem,
				() => { LockButtons(false); });
		}
		
		/// <summary>
		/// Disposes the previous set before creating a new one, so repeated calls from
		/// OnChestUpdated and OnChestTimeUpdate do not stack handlers. For a free chest still on
		/// cooldown it also schedules OnChestTimeUpdate at AvailableFrom and adds that action to
		/// the set, so it is disposed along with the subscriptions.
		/// </summary>
		private void Subscribe()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("UserChests.OnChestsUpdated", OnChestUpdated),
				CommandsStreams.Main.Subscribe<BonusLogInfo>(EVENT_RECEIVED_REWARDS, OnReceiveRewards),
				CommandsStreams.Main.Subscribe("OfferButtonsController.ChestEventFinished", CloseIfEventChest),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closingScreen", OnClosingScreen),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.hidingScreen", OnHidingScreen)
			};
			
			var chestInfo = _chestContext.Chest;
			var notAvailableButFree = !chestInfo.IsAvailable && chestInfo.IsFree;
			
			if (notAvailableButFree)
			{
				var action = ScheduledActionFactory.CreateActionAtTime(OnChestTimeUpdate, chestInfo.AvailableFrom);
				CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
				_subscriptions.Add(action);
			}
		}

		/// <summary>
		/// Only this screen's own hide event sets the flag.
		/// </summary>
		private void OnHidingScreen(ScreenType screen)
		{
			if (screen == ScreenType.ChestScreen)
			{
				_wasHidden = true;
			}
		}

		private void OnClosingScreen(ScreenType screen)
		{
			if (screen == ScreenType.ChestScreen)
			{
				Reset();
			}
		}

		/// <summary>
		/// Clears the stored rewards and the hidden flag so the next open starts fresh instead of
		/// replaying the previous result.
		/// </summary>
		private void Reset()
		{
			_rewards = null;
			_rewardsReceived = false;
			_wasHidden = false;
			_chestState = ChestState.Default;
		}

		/// <summary>
		/// Builds the flying-reward sequence from the received items; the first PremiumUsedCount
		/// items are marked as granted by premium. The list adapter is then rebuilt from the same
		/// items in reverse order. If the opening animation already finished, the reward state is
		/// chosen now; otherwise OnChestItemShown chooses it later.
		/// </summary>
		private void OnReceiveRewards(BonusLogInfo rewards)
		{
			_rewards = rewards;
			_rewardsReceived = true;
			
			var itemsToFlyingReward = new List<PopupItemShower>();
			for (int i = 0; i < rewards.Items.Count; i++)
			{
				var item = rewards.Items[i];
				var isRewardedByPremium = i < rewards.PremiumUsedCount;
				var result = _factory.CreateItem(item);
				
				// Items the factory cannot turn into a shower are dropped from both the flying
				// rewards and the list.
				if (result != null)
					itemsToFlyingReward.Add(result
						.AsExclusiveItem(item.IsExclusive)
						.AsRewardedByPremiumItem(isRewardedByPremium)
						.AsRewardState(PopupItemView.RewardState.Preview, false)
						.WithoutCalculation());
			}
			_flyingRewards.Initialize(itemsToFlyingReward, OnAllFlyingRewardsShown);
			
			// Copied before reversing so the flying order is unchanged; the adapter then appends
			// any extra items to this copy.
			var changedItems = itemsToFlyingReward.ToList();
			changedItems.Reverse();
			
			ResetScrollRect();
			// Extra premium chests are offered only when there is a single reward item.
			var moreChests = CanShowExtraChests() && !(rewards.Items.Count > 1);
			SetAdapter(new ChestItemsAdapter(_chestContext.Chest, changedItems, moreChests));
			
			if (_chestShown) OnChestItemShown();
			
			_animator.SetBool("isLoading", false);
		}

		/// <summary>
		/// Runs once the free chest's AvailableFrom time is reached. It refreshes the buttons and
		/// resubscribes, which schedules a new action only if the chest still reports as
		/// unavailable.
		/// </summary>
		private void OnChestTimeUpdate()
		{
			ShowBuyButtons();
			Subscribe();
		}

		/// <summary>
		/// In view mode the whole screen is rebuilt from the same context; outside it only the
		/// buttons and subscriptions are refreshed.
		/// </summary>
		private void OnChestUpdated()
		{
			if (_chestContext.ViewMode)
			{
				UpdateFromContext();
			}
			else
			{
				ShowBuyButtons();
				Subscribe();
			}
		}

		private void UpdateFromContext()
		{
			InitWithContext(_chestContext);
		}

		/// <summary>
		/// Clears the loading flag and drops all subscriptions, including the scheduled action;
		/// InitWithContext creates them again.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			_animator.SetBool("isLoading", false);
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// VirtualList calls this for each visible row, with data taken from ChestItemsAdapter.
		/// </summary>
		protected override void UpdateItem(GameObject go, object data)
		{
			(data as PopupItemShower).Show(go.GetComponent<PopupItemView>(), this);
		}

		private void ShowAllItemsInList()
		{
			BuyChestHelper.SwitchShowingRewards(true);   //Для подкладывания дублирования наград
			// Turns the flag off again three frames later.
			StartCoroutine(Utils.DoFramesLater(this, 3, () => BuyChestHelper.SwitchShowingRewards(false)));
		}

		/// <summary>
		/// Points the screen camera at the chest image, requests the model with no callback and
		/// sends the chest-open command.
		/// </summary>
		[UsedImplicitly]
		public void StartShowChestItem()
		{
			ScreenModelView.SetCameraTarget(_chestImage, ScreenType.ChestScreen);
			CommandsStreams.Main.OnNext("ChestLoader.EVENT_LOAD_CHEST", _chestContext.Chest.Chest, (Action) null);
			CommandsStreams.Main.OnNext("ChestItem.Open");
		}

		/// <summary>
		/// Runs when the opening finishes. If rewards are already in, several items go to the
		/// flying sequence; a single item goes either to the list or, when extra chests qualify, to
		/// the extra-chests view. If no rewards are in yet, it shows loading, and OnReceiveRewards
		/// calls back here.
		/// </summary>
		[UsedImplicitly]
		public void OnChestItemShown()
		{
			_chestShown = true;
			
			if (_rewardsReceived)
			{
				var itemsCount = _rewards.Items.Count;

				if (itemsCount > 1)
				{
					SetRewardState(RewardState.ShowFlyingRewards);
				}
				else
				{
					var moreChests = CanShowExtraChests();
					var state = moreChests ? RewardState.ShowExtraPremiumChests : RewardState.ShowListWithOneReward;
					
					SetRewardState(state);
				}
			}
			else
			{
				_animator.SetBool("isLoading", true);
			}
		}

		/// <summary>
		/// True only when the player lacks premium, the chest is not from the coop store, it is
		/// free, the first bonus grants at least one chest, the chest was available when captured,
		/// and it matches the bonus chest id.
		/// </summary>
		private bool CanShowExtraChests()
		{
			var bonus = _storage.PremiumSettings.ChestBonus.First();
			var fromSameChest = _chestContext.Chest.Chest.Id == bonus.ChestId.Id;
			var fromStore = _chestContext.IsCoopStore;
			var premiumCountGood = bonus.Count > 0;
			var withPremium = !UserInfo.HasPremium();
			var byVideo = _wasAvailable;
			var canShowExtraChests = withPremium && !fromStore && _chestContext.Chest.IsFree && premiumCountGood && byVideo && fromSameChest;
			
			return canShowExtraChests;
		}

		[UsedImplicitly]
		public void ShowFlyingRewards()
		{
			_flyingRewards.ShowRewards();
		}

		/// <summary>
		/// Does nothing before rewards arrive. While rewards are flying it finishes that sequence;
		/// otherwise, outside the coop store, it skips the chest animation and goes to the list.
		/// </summary>
		[UsedImplicitly]
		public void SkipShowingFlyingRewards()
		{
			if (!_rewardsReceived)
			{
				return;
			}

			if (_flyingRewards.IsShowing.CurrentValue)
			{
				_flyingRewards.FinishShowing();
			}
			else if (!_chestContext.IsCoopStore)
			{
				_animator.SetTrigger("SkipChest");
				OnAllFlyingRewardsShown();
			}
		}

		/// <summary>
		/// Completion callback passed to FlyingRewardsController.Initialize; it is also called
		/// directly when the animation is skipped.
		/// </summary>
		public void OnAllFlyingRewardsShown()
		{
			SetRewardState(RewardState.TransitionToList);
			ShowAllItemsInList();
			StartCoroutine(RecalculateAndShowItems());
		}

		private void SetRewardState(RewardState state)
		{
			Debug.Log(state);
			_animator.SetInteger(_rewardStateHash, (int) state);
		}

		/// <summary>
		/// The content stays hidden and movement stays off for one frame while the list lays out.
		/// The pivot is fixed on the next frame, and one frame later the list is shown and
		/// scrolled.
		/// </summary>
		private IEnumerator RecalculateAndShowItems()
		{
			_scrollRect.content.gameObject.SetVisible(false);
			Movement.enabled = false;
			
			yield return null;
			
			UpdateScrollPivot();

			yield return null;

			Movement.enabled = true;
			_scrollRect.content.gameObject.SetVisible(true);
			Movement.PerformMovementDefaultScrolls();
		}

		/// <summary>
		/// Centres narrow content: the left offset becomes half of the parent's free width.
		/// Example: a parent width of 1000 and a content width of 600 give offsetMin.x = 200. When
		/// scrolling is needed the offset is 0.
		/// </summary>
		[UsedImplicitly]
		public void UpdateScrollPivot()
		{
			var rt = _scrollRect.transform as RectTransform;
			var parentRt = _scrollRect.transform.parent as RectTransform;
			var newOffsetMin = rt.offsetMin;
			
			if (_scrollRect.HorizontalScrollingNeeded)
			{
				newOffsetMin.x = 0;
			}
			else
			{
				newOffsetMin.x = (parentRt.rect.width - _scrollRect.content.sizeDelta.x) / 2;
			}

			rt.offsetMin = newOffsetMin;
		}

		/// <summary>
		/// Clears the offsets so a new adapter starts at position 0.
		/// </summary>
		private void ResetScrollRect()
		{
			var rt = _scrollRect.transform as RectTransform;
			rt.offsetMin = Vector2.zero;
			SetPosition(0);
		}
		
		/// <summary>
		/// Every frame while a free chest is unavailable, writes the formatted cooldown to both
		/// label sets; the first set wraps it in the timer phrase.
		/// </summary>
		private void Update()
		{
			var chestInfo = _chestContext.Chest;
			var notAvailableButFree = !chestInfo.IsAvailable && chestInfo.IsFree;
			
			if (notAvailableButFree)
			{
				var hoursMinutesSeconds = Utils.ToHoursMinutesSecondsTimerString(_chestContext.Chest.Cooldown);
				foreach (var remainsText in _remainsTime)
				{
					remainsText.text = Utils.F(
						GeneratorUtils.GetPhrase(_storage, "PremiumChest_Timer"), hoursMinutesSeconds);
				}

				foreach (var text in _remainsTimeTexts)
				{
					text.text = hoursMinutesSeconds;
				}
			}
		}

		/// <summary>
		/// Event chests close the screen when their event ends; other chests ignore the signal.
		/// </summary>
		private void CloseIfEventChest()
		{
			if (_chestContext.IsEventChest)
			{
				CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.ChestScreen);
			}
		}

		/// <summary>
		/// Sets the chest type and cooldown flags, then fills the prices. Non-event chests show the
		/// unit price and ten times it for the pack. Event chests take their counts from the first
		/// two variants, and the multi price is the unit price times the second count, so 30 and 5
		/// show 150.
		/// </summary>
		[UsedImplicitly]
		public void ShowBuyButtons()
		{
			if (_chestContext == null)
			{
				Debug.LogWarning("Cant find chest context");
				return;
			}

			var type = GetChestType();
			_buttonsAnimator.SetInteger("ChestType", (int)type);
			_buttonsAnimator.SetBool("isCooldown", !_chestContext.Chest.IsAvailable);
			
			if (type != ChestType.EventChest)
			{
				var money = _chestContext.Chest.Chest.OpenPrice;
				_buyPrice.Initialize(money.Data.MoneyType.Code, money.Data.Money);
				var totalPrice = money.Data.Money * ChestsPackCount;
				_buyX10Price.Initialize(money.Data.MoneyType.Code, totalPrice);
			}
			else
			{
				var chestInfo = _chestContext.Chest;
				var variants = chestInfo.Chest.BehaviourAsEvent().Variants;
				_openSoloLabel.text = "x" + variants[0].Count;
				_openMultLabel.text = "x" + variants[1].Count;
				_openMultButtonPrice.text = (chestInfo.Chest.OpenPrice.Data.Money * variants[1].Count).ToString();

				if(!chestInfo.IsAvailable)
					_openSoloButtonCooldownValue.text = chestInfo.Cooldown.ToAdaptiveString(false);
			}
		}

		/// <summary>
		/// Checks in priority order: citadel or coop shop, then event, then video, then regular.
		/// </summary>
		private ChestType GetChestType()
		{
			return IsCitadelChest() || IsCoopShopChest() ? ChestType.CitadelOrCoop :
				_chestContext.IsEventChest ? ChestType.EventChest :
				IsVideoChest() ? ChestType.Video : ChestType.Regular;
		}

		private bool IsCoopShopChest()
		{
			// Looks up Stores by the context's store id; the null check ensures a citadel context
			// exists first.
			return _chestContext.CitadelContext != null && _storage.Stores[_chestContext.CitadelContext.StoreId].IsCoopStore();
		}

		private bool IsCitadelChest()
		{
			return _chestContext.Chest.Chest == Storage.GetStorage().EconomicSettings.CitadelChest;
		}

		private bool IsVideoChest()
		{
			return _chestContext.Chest.Chest.OpenByEvent == ServerData.Chests.OpenByEventE.video;
		}

		[UsedImplicitly]
		public void BuyChest()
		{
			// Availability at purchase time later decides whether extra premium chests may be
			// offered.
			_wasAvailable = _chestContext.Chest.IsAvailable;
			LockButtons(true);
			BuyChestHelper.BuyChest(_chestContext.Chest, () => LockButtons(false), _chestContext.IsEventChest);
		}

		[UsedImplicitly]
		public void BuyX10Chest()
		{
			LockButtons(true);
			var chestInfo = _chestContext.Chest;
			Action onComplete = () =>
			{
				LockButtons(false);
			};
			// Event chests buy their second variant's count, and only they pass replace as true;
			// other chests buy ChestsPackCount.
			var count = _chestContext.IsEventChest ? _chestContext.Chest.Chest.BehaviourAsEvent().Variants[1].Count : ChestsPackCount;
			var replace = _chestContext.IsEventChest;
			BuyChestHelper.BuyChests(chestInfo, onComplete, count, false, replace);
		}

		public void OpenByVideo()
		{
			LockButtons(true);
			VideoAdController.Instance.ShowVideo(_chestContext.Chest, () => LockButtons(false), null);
		}
		
		/// <summary>
		/// Shows an OK popup naming the wave that unlocks the chest; does nothing without a citadel
		/// context.
		/// </summary>
		public void ShowLockNotification()
		{
			var citadelContext = _chestContext.CitadelContext;
			
			if (citadelContext == null) return;
			
			var storage = Storage.GetStorage();
			var content = new OkWindowPopup.Content
			{
				Header = storage.GetPhrase("CoopSLot_LockedTitle_I"), 
				Body = Utils.F(storage.GetPhrase("CoopSLot_LockedBody_I"), citadelContext.BlockedWave),
			};
				 
			UIManager.OpenScreen(ScreenType.OkWindowPopup, Utils.WrapToContext(content));
		}

		/// <summary>
		/// Every buy path sets this to true and clears it in its completion callback.
		/// </summary>
		private void LockButtons(bool state)
		{
			_buttonsAnimator.SetBool("isLocked", state);
		}
		
		/// <summary>
		/// Same lookup as ChestItemsAdapter.GetItemName, using this screen's storage.
		/// </summary>
		private string GetItemName(UserInfoComponents.ItemInfo item)
		{
			if (!item.Item.TypeIsPiece())
			{
				return item.Item.Title.ToUpper();
			}
				
			var recipe = _storage.ItemRecipes.Values.FirstOrDefault(someRecipe => someRecipe.Items.Any(piece => piece.Key.Id == item.Item.Id));
			return recipe != null ? recipe.OutcomeItem.Title.ToUpper() : string.Empty;
		}
		
	}
}
