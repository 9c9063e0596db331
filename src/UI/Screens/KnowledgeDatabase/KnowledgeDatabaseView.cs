/*
 * Builds a knowledge base screen that shows unlocked records grouped into section views and shows
 * the chosen record's title, text and optional picture. InitWithContext sorts the sections by
 * Order and treats the first one as the holder for unread records. It splits unlocked records into
 * read and unread, places unread ones in that first section and read ones in their own sections,
 * and creates each section view on first use. Selecting an unread record sends a read command to
 * the server. The subscription to the user's record list then recomputes the read split and the
 * first section's exclamation mark. OnDisable drops the subscription and all mediator
 * registrations, so InitWithContext must run again before the screen works after it is re-enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.KnowledgeDatabase
{
[UiScreen(Type = ScreenType.KnowledgeDatabase)]
public class KnowledgeDatabaseView : MonoBehaviour, IInitWithContext,
                                     ISelectable<KnowledgeBase>, IFoldable<KnowledgeBaseSections>
{
    /// <summary>
    /// Top padding of the record layout when a picture is shown; SetState switches to
    /// NO_IMAGE_PADDING for records without one.
    /// </summary>
    private const int DEFAULT_PADDING = 650;
    private const int NO_IMAGE_PADDING = 100;

    [SerializeField]
    private float _lastPositionScrollDuration = 0.5f;

    [SerializeField]
    private ContainerManager _directoriesContainerManager;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Image _itemImage;

    [SerializeField]
    private Text _itemTitleText;

    [SerializeField]
    private UI.TextWithInlinedObjects.SplitText _itemDescriptionText;

    [SerializeField]
    private ScrollRect _directoriesScrollRect;

    [SerializeField]
    private ScrollRect _itemScrollRect;

    [SerializeField]
    private VerticalLayoutGroup _itemLayoutGroup;

    /// <summary>
    /// Keyed through Comparer, so two section objects with the same Id share one view.
    /// </summary>
    private readonly Dictionary<KnowledgeBaseSections, KnowledgeDatabaseDirectoryView> _directoryViews =
        new Dictionary<KnowledgeBaseSections, KnowledgeDatabaseDirectoryView>(new Comparer());

    private readonly KnowledgeDatabaseNotificationManager _notificationManager =
        new KnowledgeDatabaseNotificationManager();

    private readonly SelectableItemsMediator<KnowledgeBase> _selectableItemsMediator =
        new SelectableItemsMediator<KnowledgeBase>();

    private readonly SelectableItemsMediator<KnowledgeBaseSections> _selectableSectionsMediator =
        new SelectableItemsMediator<KnowledgeBaseSections>();

    private readonly UnfoldableItemsMediator<KnowledgeBaseSections> _unfoldableSectionsMediator =
        new UnfoldableItemsMediator<KnowledgeBaseSections>();

    private readonly UnfoldableItemsMediator<KnowledgeBaseSections> _unfoldableFirstSectionMediator =
        new UnfoldableItemsMediator<KnowledgeBaseSections>();

    private List<KnowledgeBaseSections> _orderedDirectoriesData;

    /// <summary>
    /// First section by Order, which collects unread records and is unfolded on open.
    /// </summary>
    private KnowledgeBaseSections _newDirectoryData;

    private Dictionary<int, KnowledgeBase> _itemsData;

    private UserInfo _userInfo;

    private CompositeDisposable _disposables;

    private List<KnowledgeBase> _readItemsData;

    /// <summary>
    /// A deferred LINQ query, so it re-runs IsUnlocked and the Except each time it is enumerated.
    /// </summary>
    private IEnumerable<KnowledgeBase> _unreadItemsData;

    private KnowledgeBase _selectedItem;

    /// <summary>
    /// Values sent to the animator's "RecordState" parameter in SetState.
    /// </summary>
    private enum State
    {
        Default   = 0,
        Selected  = 1,
        NoImage   = 2
    }

    public void InitWithContext(object context)
    {
        _selectedItem = null;

        _selectableItemsMediator.Register(this);
        _unfoldableSectionsMediator.Register(this);

        var directoriesDictionary = Storage.GetStorage().KnowledgeBaseSections;
        _orderedDirectoriesData = (from value in directoriesDictionary.Values
                                   orderby value.Order
                                   select value).ToList();

        // With no sections the method stops here, leaving _itemsData, _userInfo, _disposables and
        // _readItemsData unset.
        if (!_orderedDirectoriesData.Any())
            return;

        _newDirectoryData = _orderedDirectoriesData[0];

        _itemsData = Storage.GetStorage().KnowledgeBases;

        _userInfo = UserInfo.GetUserInfo();

        _disposables = new CompositeDisposable(
            _userInfo.KnowledgeBaseItems.Subscribe(OnKnowledgeBaseItemsChange)
        );

        IEnumerable<KnowledgeBase> availableItemsData = _itemsData.Values.Where(IsUnlocked);

        // Read means unlocked and either listed in the user's records (IDs missing from storage
        // are skipped) or free of restrictions, even if never opened.
        _readItemsData = availableItemsData.Intersect(_userInfo.KnowledgeBaseItems
                                                         .Where(itemInfo => _itemsData
                                                                   .ContainsKey(itemInfo.ID))
                                                         .Select(itemInfo => _itemsData[itemInfo.ID]))
                                         .Union(availableItemsData.Where(HasNoRestrictions))
                                         .ToList();

        UpdateItemsData();

        foreach (KnowledgeBase itemData in _unreadItemsData)
            AddItemToDirectory(itemData, _newDirectoryData);

        // Each read record goes to its own section and is then taken out of the new-records
        // section; RemoveItemFromDirectory drops that section's view when RemoveItem returns true.
        foreach (KnowledgeBase itemData in _readItemsData)
        {
            AddItemToDirectory(itemData, itemData.Section);

            if (_directoryViews.ContainsKey(_newDirectoryData))
                RemoveItemFromDirectory(itemData, _newDirectoryData);
        }

        if (_directoryViews.TryGetValue(_newDirectoryData, out var directoryView))
        {
            directoryView.SetFoldoutState(true);
            directoryView.SetExclamationMark(_notificationManager.HasNewItems());
        }

        // Marks the first section in Order that has a view whose GameObject is active, then stops.
        foreach (var directoryData in _orderedDirectoriesData)
        {
            if (!_directoryViews.ContainsKey(directoryData))
                continue;

            var view = _directoryViews[directoryData];

            if (!view.gameObject.activeSelf)
                continue;

            view.SetActiveState(true);

            break;
        }

        // 1.0 is the top of a ScrollRect's vertical range.
        _directoriesScrollRect.verticalNormalizedPosition = 1.0f;
    }

    private void OnEnable() => SetState(State.Default);

    /// <summary>
    /// Undoes the registrations made in InitWithContext, so selection and unfold callbacks stop
    /// until it is called again.
    /// </summary>
    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _disposables);

        _selectableItemsMediator.UnregisterAll();
        _selectableSectionsMediator.UnregisterAll();
        _unfoldableSectionsMediator.UnregisterAll();
        _unfoldableFirstSectionMediator.UnregisterAll();
    }

    /// <summary>
    /// Only recomputes the read and unread sets and the badge; existing record views stay in the
    /// sections they were placed in.
    /// </summary>
    private void OnKnowledgeBaseItemsChange(ReactiveListCommand command, UserInfoComponents.KnowledgeBaseItemInfo[] updatedItems)
    {
        UpdateItemsData();
        UpdateExclamationMark();
    }

    private void AddItemToDirectory(KnowledgeBase itemData, KnowledgeBaseSections directoryData)
    {
        var directoryView = GetDirectoryView(directoryData);
        // The second argument is true only when the target is the new-records section.
        directoryView.AddItem(itemData, directoryData == _newDirectoryData);
    }

    private void RemoveItemFromDirectory(KnowledgeBase itemData, KnowledgeBaseSections directoryData)
    {
        var directoryView = GetDirectoryView(directoryData);

        if (directoryView.RemoveItem(itemData))
            RemoveDirectoryView(directoryData);
    }

    private KnowledgeDatabaseDirectoryView CreateDirectoryView(KnowledgeBaseSections directoryData)
    {
        // The prefab instance gets all four mediators before Initialize; the flag is false only
        // for the new-records section.
        var directoryView = _directoriesContainerManager.AddPrefabItem().GetComponent<KnowledgeDatabaseDirectoryView>();
        directoryView.SetMediators(_selectableItemsMediator, _selectableSectionsMediator,
                                     _unfoldableSectionsMediator, _unfoldableFirstSectionMediator)
                       .Initialize(directoryData, directoryData != _newDirectoryData);

        _directoryViews[directoryData] = directoryView;

        // Called after every insert so that sibling order keeps following section Order.
        OrderDirectoryViews();

        return directoryView;
    }

    private KnowledgeDatabaseDirectoryView GetDirectoryView(KnowledgeBaseSections directoryData)
    {
        if (_directoryViews.ContainsKey(directoryData))
            return _directoryViews[directoryData];

        return CreateDirectoryView(directoryData);
    }

    private void RemoveDirectoryView(KnowledgeBaseSections directoryData)
    {
        var directoryView = _directoryViews[directoryData];
        _directoryViews.Remove(directoryData);

        _directoriesContainerManager.Remove(directoryView.gameObject);

        OrderDirectoryViews();
    }

    private void OrderDirectoryViews()
    {
        // SetAsLastSibling in ascending Order leaves the views sorted. Example: views for Orders
        // 3, 1, 2 are moved in the sequence 1, 2, 3, which ends as 1, 2, 3.
        foreach (var directory in _orderedDirectoriesData.Intersect(_directoryViews.Keys))
            _directoryViews[directory].transform.SetAsLastSibling();
    }

    private bool IsUnlocked(KnowledgeBase itemData) => _notificationManager.IsUnlocked(itemData);

    private bool HasNoRestrictions(KnowledgeBase itemData) => _notificationManager.HasNoRestrictions(itemData);

    public void OnSelected(KnowledgeBase itemData)
    {
        _selectedItem = itemData;

        // An empty or null Picture selects NoImage. That state uses the smaller padding and skips
        // the Resources load below.
        var state = string.IsNullOrEmpty(itemData.Picture) ? State.NoImage : State.Selected;
        SetState(state);

        _itemTitleText.text = itemData.Title;
        _itemDescriptionText.Show(itemData.Description);

        if (state == State.Selected)
            _itemImage.sprite = Resources.Load<Sprite>(itemData.Picture);

        _itemScrollRect.verticalNormalizedPosition = 1.0f;

        // Records already counted as read send no command and give no reward.
        if (_readItemsData.Contains(itemData))
            return;

        var command = new ReadKnowledgeDatabaseRecordCommand(itemData.Id)
        {
            OnSuccess = data =>
            {
                // On success, only Money-type bonuses are collected; the popup opens only if at
                // least one exists.
                if (itemData.Bonus == null)
                    return;

                var moneyRewards = itemData.Bonus
                                           .Where(bonus => bonus.DataIsMoney())
                                           .Select(bonus => bonus.DataAsMoney().Data)
                                           .ToList();

                if (moneyRewards.Any()) UIManager.OpenScreen(ScreenType.GetResourcePopup, moneyRewards);
            },
            OnError = Debug.LogError
        };

        CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
    }

    private void UpdateItemsData()
    {
        IEnumerable<KnowledgeBase> availableItemsData = _itemsData.Values.Where(IsUnlocked);

        _readItemsData = availableItemsData.Intersect(_userInfo.KnowledgeBaseItems
                                                         .Where(itemInfo => _itemsData
                                                                   .ContainsKey(itemInfo.ID))
                                                         .Select(itemInfo => _itemsData[itemInfo.ID]))
                                      .Union(availableItemsData.Where(HasNoRestrictions))
                                      .ToList();

        _unreadItemsData = availableItemsData.Except(_readItemsData);
    }

    private void UpdateExclamationMark()
    {
        if (_directoryViews.TryGetValue(_newDirectoryData, out var directoryView))
            directoryView.SetExclamationMark(_notificationManager.HasNewItems());
    }

    public void OnUnfolded(KnowledgeBaseSections selectedDirectory)
    {
        // Last throws InvalidOperationException when no section view is active, so at least one
        // must be visible when this is called.
        var lastFeasibleDirectory = _orderedDirectoriesData.Where(key => _directoryViews.ContainsKey(key))
                                                           .Last(key => _directoryViews[key].gameObject.activeSelf);

        if (selectedDirectory == lastFeasibleDirectory && _directoriesScrollRect != null)
            ScrollToEnd(_lastPositionScrollDuration);

        // Until a record is selected, each unfolded section is broadcast to the first-section
        // mediator.
        if (_selectedItem == null)
            _unfoldableFirstSectionMediator.BroadcastUnfold(selectedDirectory);
    }

    private void ScrollToEnd(float duration) => StartCoroutine(ScrollNextFrame(duration));

    private IEnumerator ScrollNextFrame(float duration)
    {
        // Waiting until the end of the frame lets the layout take in the unfolded content before
        // the scroll target is computed; 0.0 is the bottom.
        yield return new WaitForEndOfFrame();

        _directoriesScrollRect.GetComponent<ScrollRectTweener>().ScrollVertical(0.0f, duration);
    }

    private void SetState(State state)
    {
        _animator.SetEnum("RecordState", state);

        Utils.SetPadding(_itemLayoutGroup, Utils.Padding.Top, state == State.NoImage ? NO_IMAGE_PADDING : DEFAULT_PADDING);
    }

    /// <summary>
    /// Compares sections by Id only, ignoring the other fields.
    /// </summary>
    private class Comparer : IEqualityComparer<KnowledgeBaseSections>
    {
        public bool Equals(KnowledgeBaseSections x, KnowledgeBaseSections y) => x.Id == y.Id;

        public int GetHashCode(KnowledgeBaseSections obj) => obj.Id.GetHashCode();
    }
}
}
