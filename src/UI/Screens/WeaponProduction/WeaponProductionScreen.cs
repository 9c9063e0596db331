/*
 * Runs the production screen. On enable it creates a ProductionManager and subscribes to its item
 * list and selected item, then shows the current tab's items, in a fixed sort order, through the
 * WeaponProductionVirtualList on the same GameObject. Tab predicates built in Awake decide both
 * which items a tab lists and whether its button shows a "new" badge. Selecting an item subscribes
 * to that item's production state, which refreshes costs, timers, item info and badges, while
 * Update counts the remaining production time down each frame and reprices acceleration. A
 * selection is requested by sending "ProductionManager.SelectProductionItem" on
 * CommandsStreams.Main, and the result arrives through the manager's SelectedItem stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UI.Screens.Common;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using ServerData;
using UIExtension.Controllers;


namespace UI.Screens.WeaponProduction
{
  [UiScreen(Type = ScreenType.WeaponProduction)]
  public class WeaponProductionScreen : MonoBehaviour, IInitWithContext
  {
    /// <summary>
    /// PlayerPrefs key under which OnEnable stores the current server time as Unix seconds cast to
    /// int.
    /// </summary>
    public const string LAST_OPEN_PRODUCTION_TIME = "LAST_PRODUCTION_TIME";

    /// <summary>
    /// Message keys for CommandsStreams.Main; the closed event is published from OnDisable.
    /// </summary>
    public const string EVENT_SCREEN_CLOSED              = "WeaponProductionScreen.EventScreenClosed";
    public const string EVENT_PRODUCTION_COMPLETE        = "WeaponProductionScreen.EventProductionComplete";
    public const string EVENT_PRODUCTION_START           = "WeaponProductionScreen.EventProductionStart";

    /// <summary>
    /// Set in the inspector. SelectCurrentTab and InitWithContext take .Button from the matching
    /// entry directly, so any TabType that can be selected needs an entry with a Button.
    /// </summary>
    [SerializeField] private Tab[] _tabs;
    [SerializeField] private ContainerManager _costContainer;
    /// <summary>
    /// Refreshed only when the selected item is a kit.
    /// </summary>
    [SerializeField] private ContainerManager _totalCostContainer;
    [SerializeField] private Text _produceTimer;
    [SerializeField] private Text _totalProduceTimer;
    [SerializeField] private Text _timeLeftLabel;
    [SerializeField] private Text _accelerateCostLabel;

    private CompositeDisposable _subscriptions;
    private WeaponProductionVirtualList _virtualList;
    private ProductionItemInfo _itemInfo;
    private Storage _storage;

    /// <summary>
    /// Key into _tabFilters; chooses both the list content and the tab that is highlighted.
    /// </summary>
    private TabType _curentTabType;
    private Dictionary<TabType, Predicate<Item>> _tabFilters;
    private UserInfo _userInfo;
    private IDisposable _itemSubscription;
    private ProductionItem _selectedItem;
    /// <summary>
    /// Remaining production time of the selected item. It is set from server time when the item's
    /// state becomes InProduction and is counted down in Update.
    /// </summary>
    private TimeSpan _duration;
    private ProductionManager _productionManager;

    public enum TabType
    {
      All,
      Favorite,
      Grenade,
      Medic,
      Special
    }

    [Serializable]
    public class Tab
    {
      public TabType Type;
      public ProductionTabButtonView Button;
    }

    /// <summary>
    /// GetComponent needs WeaponProductionVirtualList and ProductionItemInfo on this GameObject;
    /// the user info is read once here and reused by every filter.
    /// </summary>
    private void Awake()
    {
      _virtualList = GetComponent<WeaponProductionVirtualList>();
      _itemInfo = GetComponent<ProductionItemInfo>();
      _storage = Storage.GetStorage();
      _userInfo = AuthServer.Get().UserInfo.CurrentValue;

      // Every tab except Special requires IsVisibleInProduction. Favorite accepts favorites of any
      // category, and Special always returns false, so it lists nothing and never shows a badge.
      _tabFilters = new Dictionary<TabType, Predicate<Item>>
                    {
                      {TabType.All, item =>  item.IsVisibleInProduction(_userInfo) && (item.IsWeapon()  || item.IsBattleItem() || item.IsArmor()|| item.IsKit())},
                      {TabType.Favorite, item =>  item.IsVisibleInProduction(_userInfo) && item.IsFavorite()},
                      {TabType.Grenade, item =>  item.IsVisibleInProduction(_userInfo) && (item.IsGrenade() || item.IsStasisGrenade() || IsGrenadeKit(item))},
                      {TabType.Medic, item =>  item.IsVisibleInProduction(_userInfo) && (item.IsMedicItem() || IsMedicKit(item))},
                      {TabType.Special, item => false}
                    };
    }

    private void OnEnable()
    {
      PlayerPrefs.SetInt(LAST_OPEN_PRODUCTION_TIME, (int) Utils.GetUnixTimeStampUtc(ServerSide.UserInfoComponents.TimeManager.Get().Now));
      // A new manager on each enable. The subscriptions must exist before SelectCurrentTab,
      // because UpdateVirtualListContent reads the manager's items.
      _productionManager = new ProductionManager();
      _subscriptions = new CompositeDisposable
                       {
                         _productionManager.ProductionItems.Subscribe(UpdateVirtualListContent),
                         _productionManager.SelectedItem.Subscribe(OnEventSelect)
                       };
      // Always reopens on All; the force flag rebuilds the list even though the tab type has not
      // changed.
      _curentTabType = TabType.All;
      SelectCurrentTab(true);
    }

    private void OnDisable()
    {
      // Disposes the subscriptions before the manager they observe, then the selected item's state
      // subscription.
      Utils.DisposeAndSetNull(ref _subscriptions);
      Utils.DisposeAndSetNull(ref _productionManager);
      Utils.DisposeAndSetNull(ref _itemSubscription);
      CommandsStreams.Main.OnNext(EVENT_SCREEN_CLOSED);
    }

    /// <summary>
    /// True for a kit holding at least one grenade or stasis grenade; Find returns null when no
    /// element matches.
    /// </summary>
    private bool IsGrenadeKit(Item item)
    {
      return item.IsKit() && item.TypeAsKit().Items.Find(element => element.Item.IsGrenade() || element.Item.IsStasisGrenade()) != null;
    }

    private bool IsMedicKit(Item item)
    {
      return item.IsKit() && item.TypeAsKit().Items.Find(element => element.Item.IsMedicItem()) != null;
    }
    
    /// <summary>
    /// Drops the previous item's state subscription first, so only one item drives the labels. A
    /// null selection returns early and leaves the labels as they were.
    /// </summary>
    private void OnEventSelect(ProductionItem productionItem)
    {
      if (_itemSubscription != null)
      {
        Utils.DisposeAndSetNull(ref _itemSubscription);
      }

      _selectedItem = productionItem;

      if (_selectedItem == null)
      {
        return;
      }

      // Marking the item visited affects UpdateBadges, which only counts unvisited items.
      _selectedItem.Item.MarkAsVisited();

      _itemSubscription = _selectedItem.ProductionState.Subscribe(state =>
      {
         // Price and time come from the Storage entry with the same id, not from the
         // ProductionItem.
         var item = _storage.Items[productionItem.Item.Id];

         _produceTimer.text = item.ProduceTime.ToHoursMinutesSecondsTimerString();

         _itemInfo.SetItem(_selectedItem);

         // Only the InProduction state resets _duration; in other states Update returns early, so
         // the old value is not shown.
         if (state == ProductionItem.ProductionStates.InProduction)
         {
           _duration = _selectedItem.ProductionEnd - ServerSide.UserInfoComponents.TimeManager.Get().Now;
         }

         UpdateBadges();

         _costContainer.Clear();

         // Costs are listed by ascending money type Ord.
         _costContainer.FillWithItems<Money, ResourceItem>(item.ProducePrice.OrderBy(money => money.Data.MoneyType.Ord),
           (money, resourceItem) => resourceItem.Initialize(money.Data.MoneyType.Code, money.Data.Money, true));

         // For a kit, only its first entry counts: total cost is that item's price times its
         // Count, and total time is its produce time added Count times.
         if (_itemInfo.Item.IsKit())
         {
           _totalCostContainer.Clear();
           
           var kit = _itemInfo.Item.TypeAsKit();
           var kitItem = kit.Items.First();

           _totalCostContainer.FillWithItems<Money, ResourceItem>(kitItem.Item.ProducePrice,
             (money, resourceItem) =>
             {
               resourceItem.Initialize(money.Data.MoneyType.Code, money.Data.Money * kitItem.Count, false);
               resourceItem.SetState((int) ResourceItem.ResourceItemState.Check);
             });

           var ProduceTime = TimeSpan.Zero;

           // Same as multiplying by Count; for example, Count 3 with a 10-minute produce time
           // gives 30 minutes, and Count 0 gives zero.
           for (int i = 0; i < kitItem.Count; i++)
           {
             ProduceTime += kitItem.Item.ProduceTime;
           }

           _totalProduceTimer.text = ProduceTime.ToHoursMinutesSecondsTimerString();
         }
      });
    }

    /// <summary>
    /// A tab shows the badge when any Storage item passing that tab's filter is unvisited and not
    /// blocked by a technology condition. This checks all Storage items, not only the manager's
    /// list.
    /// </summary>
    private void UpdateBadges()
    {
      foreach (var filter in _tabFilters)
      {
        var showBadge = _storage.Items.Values.ToList().FindAll(filter.Value)
                                .Any(item => !item.IsVisited() && !IsNeedTechnology(item));

        // A tab type without an entry or without a Button is skipped.
        var tab = _tabs.Find(item => item.Type == filter.Key);

        if (tab != null && tab.Button)
        {
          tab.Button.SetBadgeNewState(showBadge);
        }
      }
    }

    /// <summary>
    /// Only a failed condition of type Technology counts; no failure, or a failure of another kind,
    /// returns false.
    /// </summary>
    private bool IsNeedTechnology(Item storageItem)
    {
      var failedCondition = _userInfo.GetFailedCondition(storageItem.ProduceRestrictions);
      var isNeedTechnology = failedCondition != null && failedCondition.ConditionType == ConditionType.Technology;
      return isNeedTechnology;
    }

    private void SelectCurrentTab(bool forceUpdateContent = false)
    {
      SelectTab(_tabs.ToList().Find(tab => tab.Type == _curentTabType).Button.gameObject, forceUpdateContent);
    }

    public void SelectTab(GameObject tab)
    {
      SelectTab(tab, false);
    }

    /// <summary>
    /// Highlights only the button whose GameObject matches. The sound, list rebuild and scroll
    /// reset happen only when the tab type changes or the force flag is set, so clicking the active
    /// tab again only re-highlights it.
    /// </summary>
    public void SelectTab(GameObject tab, bool forceUpdateContent)
    {
      Array.ForEach(_tabs, tabInfo =>
      {
        var active = tabInfo.Button.gameObject == tab;
        tabInfo.Button.SetHighlighted(active);

        if (active)
        {
          if (_curentTabType != tabInfo.Type || forceUpdateContent)
          {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.ProductionTabSwitch);
            _curentTabType = tabInfo.Type;
            UpdateVirtualListContent();
            _virtualList.ResetScrollPosition();
          }
        }
      });
    }
    
    /// <summary>
    /// Filters the manager's items with the current tab's predicate, then sorts them. Producible
    /// items come first; kits and battle items come after the rest; then higher class order comes
    /// first, weapons before others, ascending Order, and kits first. For example, two producible
    /// weapons with class orders 3 and 1 are listed 3 then 1.
    /// </summary>
    private void UpdateVirtualListContent()
    {
     var finted = _productionManager.ProductionItems.ToList().FindAll(productionItem => _tabFilters[_curentTabType].Invoke(productionItem.Item));
     var orderedItems = finted.OrderBy(item => item.Item.IsProducible(_userInfo) ? -1 : 1 )
                               .ThenBy(item => item.Item.IsKit() || item.Item.IsBattleItem() ? 1 : -1 )
                               .ThenByDescending(item => CompareItems(item.Item))
                               .ThenBy(item => item.Item.IsWeapon() ? -1 : 1 )
                               .ThenBy(item => item.Item.Order)
                               .ThenBy(item => item.Item.IsKit() ? -1 : 1 )
                               .ToList();
      _virtualList.SetAdapter(new ProductionItemAdapter(orderedItems));
      // If the current selection is not in the new list, the first item is requested at the end of
      // the frame. An empty list leaves the selection as it is.
      if (!orderedItems.Contains(_selectedItem) && orderedItems.Any())
      {
        StartCoroutine(WaitNextFrame(() => CommandsStreams.Main.OnNext("ProductionManager.SelectProductionItem", orderedItems.First().Id)));
      }
    }

    /// <summary>
    /// Sort key taken from the class order. Any item that is not a weapon or armor is read as a
    /// battle item, and a kit uses the battle class of its first item.
    /// </summary>
    private int CompareItems(Item item)
    {
      if (item.IsWeapon())
        return item.TypeAsWeapon().Class.Order;
      
      if (item.IsArmor())
        return item.TypeAsArmor().Class.Order;
      
      var subitem = item;

      if (item.IsKit()) 
        subitem = item.TypeAsKit().Items.First().Item;

      return subitem.TypeAsBattle().Class.Order;
    }

    /// <summary>
    /// The context may carry a wrapped TabType, which force-switches the tab, and an Item, whose
    /// selection is sent from a coroutine.
    /// </summary>
    public void InitWithContext(object context)
    {
      var tabToSwitch = context.GetFromContext<Utils.Wrapper<TabType>>();

      if (tabToSwitch != null)
      {
        SelectTab(_tabs.Find(tab => tab.Type == tabToSwitch.Value).Button.gameObject, true);
      }

      var selectItemOnEnable = context.GetFromContext<Item>();
      if (selectItemOnEnable != null)
      {
        StartCoroutine(Utils.CreateEnumerator(() => CommandsStreams.Main.OnNext("ProductionManager.SelectProductionItem", selectItemOnEnable.Id)));
      }
    }

    /// <summary>
    /// Prices acceleration from the current slot's end time, not from _duration. The command is
    /// sent only when the user has enough money; the success handler does nothing, and errors are
    /// only logged.
    /// </summary>
    [UsedImplicitly]
    public void OnProductionAccelerateButtonClick()
    {
      var slot = _userInfo.ProductionInfo.GetCurrentSlotInProduction();
      if (slot == null)
      {
        return;
      }

      var money = AdminInfo.GetTimeCostMoney(slot.EndTime - ServerSide.UserInfoComponents.TimeManager.Get().Now);

      if (_userInfo.CheckEnoughMoney(money))
      {
        var command = new ProductionAccelerateCommand(slot.Id)
        {
          OnSuccess = data =>
          {
          }, OnError = OnAccelerateError
        };
        CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
      }
    }

    private void OnAccelerateError(string errorMessage)
    {
      switch (errorMessage)
      {
        case "ERROR_ACCELERATE_TECHNOLOGY_NOT_ENOUGH_MONEY":
          Debug.LogError("Not enough money");
          break;
        default:
          Debug.LogError(errorMessage);
          break;
      }
    }

    /// <summary>
    /// Counts down with Time.deltaTime, so it follows frame time and not the server clock. At or
    /// below zero it clamps to zero and updates the labels once more; after that _duration is zero
    /// and Update returns early.
    /// </summary>
    private void Update()
    {
      if (_selectedItem == null ||
          _selectedItem.ProductionState.CurrentValue != ProductionItem.ProductionStates.InProduction ||
          _duration <= TimeSpan.Zero)
      {
        return;
      }

      _duration -= TimeSpan.FromSeconds(Time.deltaTime);

      if (_duration > TimeSpan.Zero)
      {
        _timeLeftLabel.text = _duration.ToHoursMinutesSecondsTimerString();
        UpdateAccelerateCostPrice();
      }
      else
      {
        _duration = TimeSpan.Zero;
        _timeLeftLabel.text = _duration.ToHoursMinutesSecondsTimerString();
        UpdateAccelerateCostPrice();
      }
    }

    /// <summary>
    /// Shows the cost AdminInfo gives for the remaining _duration.
    /// </summary>
    private void UpdateAccelerateCostPrice()
    {
      var cost = AdminInfo.GetTimeCost(_duration).ToString();
      _accelerateCostLabel.text = cost;
    }

    /// <summary>
    /// Matches the signature of the ProductionItems subscription; it ignores both arguments and
    /// rebuilds the whole list.
    /// </summary>
    private void UpdateVirtualListContent(ReactiveListCommand command, ProductionItem[] productionItems)
    {
      UpdateVirtualListContent();
    }

    /// <summary>
    /// Toggles the liked flag and broadcasts it; WeaponProductionVirtualList writes the flag to
    /// Storage. On the Favorite tab the list is rebuilt so an unliked item drops out.
    /// </summary>
    public void OnFavoriteButtonClick()
    {
      var item = _itemInfo.Item;
      if (item == null)
      {
        return;
      }

      _itemInfo.IsLiked = !_itemInfo.IsLiked;

      CommandsStreams.Main.OnNext("ProductionItemInList.EventSetFavorite", item.Id, _itemInfo.IsLiked);

      if (_curentTabType == TabType.Favorite)
      {
        UpdateVirtualListContent();
      }
    }

    /// <summary>
    /// Needs a selected item whose failed restriction is a technology condition. It opens the Lab
    /// screen; its callback closes this screen and, on the next frame, opens TechnologyInfo for the
    /// user's matching technology.
    /// </summary>
    [UsedImplicitly]
    public void OnGotoTechnologiesScreenClick()
    {
      var failedCondition = _userInfo.GetFailedCondition(_selectedItem.Item.ProduceRestrictions);
      var storageTechnology = failedCondition.ConditionAsTechnology.Technology;

      // Matches by the same storage technology instance, not by equality.
      var userTechnology = _userInfo.Technologies.Find(t => ReferenceEquals(t.StorageTech, storageTechnology));

      BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Lab, ScreenType.Laboratory, new object[] {true}.WrapToContext(),
        () =>
        {
          UIManager.CloseScreen(ScreenType.WeaponProduction);
          var action = global::Common.Scheduler.ScheduledActionFactory.CreateNextFrameAction(() => UIManager.OpenScreen(ScreenType.TechnologyInfo, new object[] {userTechnology}.WrapToContext(), true));
          CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
        });
    }

    /// <summary>
    /// Runs the action after the current frame has finished rendering.
    /// </summary>
    private IEnumerator WaitNextFrame(Action action)
    {
      yield return new WaitForEndOfFrame();
      action?.Invoke();
    }
  }
}
