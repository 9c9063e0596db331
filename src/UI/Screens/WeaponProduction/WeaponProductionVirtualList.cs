/*
 * List view used by the production screen. WeaponProductionScreen gives it a
 * ProductionItemAdapter, and each row holds several ProductionItemInList cells. While enabled, it
 * listens on CommandsStreams.Main for scroll requests by item id and for favorite toggles, which
 * it writes to the Storage item.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using ServerData;
using UIExtension.Controllers;
using global::Common.Scheduler;

namespace UI.Screens.WeaponProduction
{
  public class WeaponProductionVirtualList : VirtualList
  {
    public const string SCROLL_TO_ITEM = "WeaponProductionVirtualList.ScrollToItem";
    private CompositeDisposable _subscriptions;
    private ProductionItemAdapter _productionAdapter;

    private Storage _storage;

    private int _selectedItemId;
    private int _prevSelection;


    private void Awake()
    {
      base.Awake();
      _storage = Storage.GetStorage();
    }

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable();
      _subscriptions.Add(CommandsStreams.Main.Subscribe<int>(SCROLL_TO_ITEM, ScrollToItem));
      _subscriptions.Add(CommandsStreams.Main.Subscribe<int, bool>("ProductionItemInList.EventSetFavorite", OnEventSetFavorite));
    }

    private void ScrollToItem(int id)
    {
      if (_productionAdapter != null)
      {
        int index = _productionAdapter.GetIndexByItemId(id);
        JumpToItemCenter(index);
      }
    }

    private void OnEventSetFavorite(int itemId, bool value)
    {
      _storage.Items[itemId].SetFavorite(value);
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      Utils.DisposeAndSetNull(ref _subscriptions);
      _selectedItemId = 0;
    }

    /// <summary>
    /// Keeps a typed reference for ScrollToItem; an adapter of another type leaves it null, and
    /// scroll requests are then ignored.
    /// </summary>
    public void SetAdapter(IAdapter adapter)
    {
      _selectedItemId = 0;
      _productionAdapter = adapter as ProductionItemAdapter;
      base.SetAdapter(adapter);
    }

    /// <summary>
    /// Fills the row's cells in data order and marks the remaining cells as dummies; for example, 2
    /// items in a 4-cell row leave 2 dummy cells.
    /// </summary>
    protected override void UpdateItem(GameObject go, object data)
    {
      var productionItems = data as IEnumerable<ProductionItem>;
      if (productionItems == null)
      {
        return;
      }

      var count = 0;

      var items = go.GetComponentsInChildren<ProductionItemInList>();
      foreach (var productionItem in productionItems)
      {
        items[count].Init(productionItem, false);
        count++;
      }

      for (; count < items.Length; count++)
      {
        items[count].InitAsDummy();
      }
    }

    /// <summary>
    /// Resets the scroll to position 0 on the next frame through the scheduler, not immediately.
    /// </summary>
    public void ResetScrollPosition()
    {
      var action = ScheduledActionFactory.CreateNextFrameAction(() => SetPosition(0));

      CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
    }
  }
}
