/*
 * Shows one knowledge-base section as a foldable header with a list of entry views under it, and
 * keeps its highlight in step with selections made anywhere on the screen. A caller must call
 * SetMediators and then Initialize before AddItem or RemoveItem, because both use the item
 * mediator. Entries are keyed by Id, created from the container's prefab, ordered as siblings by
 * Order then Id, and registered with the shared item mediator. Toggling the foldout selects this
 * section for all listeners and, when opening, announces the unfold; OnUnfolded can then select
 * the first visible entry.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using Yarx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.KnowledgeDatabase
{
    /// <summary>
    /// Listens for entry selection, section selection and section unfolding, so one object is
    /// registered with three of the four mediators it holds.
    /// </summary>
    public class KnowledgeDatabaseDirectoryView : MonoBehaviour,
        ISelectable<KnowledgeBaseSections>,
        IFoldable<KnowledgeBaseSections>,
        ISelectable<KnowledgeBase>
    {
        private const string ANIMATOR_PARAMETER_KEY_NEW = "isNew";
        private const string ANIMATOR_PARAMETER_KEY_ACTIVE = "isActive";

        [SerializeField] private ContainerManager _itemsContainerManager;
        [SerializeField] private Animator _animator;
        [SerializeField] private CustomToggle _foldoutButton;
        [SerializeField] private Text _titleText;

        private CompositeDisposable _disposables;

        /// <summary>
        /// Uses the Id-based Comparer, so two KnowledgeBase objects with the same Id share one
        /// view, and AddItem on a known Id reinitializes the existing view instead of adding a
        /// second.
        /// </summary>
        private readonly Dictionary<KnowledgeBase, KnowledgeDatabaseItemView> _itemViews =
            new Dictionary<KnowledgeBase, KnowledgeDatabaseItemView>(new Comparer());

        private KnowledgeBaseSections _directoryData;
        private bool _selectFirstElementOnFolout;

        private SelectableItemsMediator<KnowledgeBase> _selectableItemsMediator;

        private SelectableItemsMediator<KnowledgeBaseSections>
            _selectableSectionsMediator;

        /// <summary>
        /// Only the first-section mediator receives this view as a listener; the other is used only
        /// to broadcast this section's own unfolds, so OnUnfolded runs only for broadcasts on the
        /// first-section mediator.
        /// </summary>
        private UnfoldableItemsMediator<KnowledgeBaseSections> _unfoldableSectionsMediator;

        private UnfoldableItemsMediator<KnowledgeBaseSections> _unfoldableFirstSectionMediator;

        private bool _initialized;

        public KnowledgeDatabaseDirectoryView SetMediators(
            [NotNull] SelectableItemsMediator<KnowledgeBase> selectableItemsMediator,
            [NotNull] SelectableItemsMediator<KnowledgeBaseSections> selectableSectionsMediator,
            [NotNull] UnfoldableItemsMediator<KnowledgeBaseSections> unfoldableSectionsMediator,
            [NotNull] UnfoldableItemsMediator<KnowledgeBaseSections> unfoldableFirstSectionMediator)
        {
            _selectableItemsMediator = selectableItemsMediator;
            _selectableSectionsMediator = selectableSectionsMediator;
            _unfoldableSectionsMediator = unfoldableSectionsMediator;
            _unfoldableFirstSectionMediator = unfoldableFirstSectionMediator;

            return this;
        }

        public void Initialize([NotNull] KnowledgeBaseSections directoryData, bool selectFirstElementOnFolout)
        {
            _directoryData = directoryData;
            _selectFirstElementOnFolout = selectFirstElementOnFolout;

            _selectableItemsMediator.Register(this);
            _selectableSectionsMediator.Register(this);
            _unfoldableFirstSectionMediator.Register(this);

            _titleText.text = directoryData.Title;
            _foldoutButton.Value = false;

            SetActiveState(false);
            _initialized = true;
        }

        public void AddItem([NotNull] KnowledgeBase itemData, bool isNew)
        {
            if (!_itemViews.ContainsKey(itemData))
            {
                _itemViews[itemData] =
                    _itemsContainerManager.AddPrefabItem().GetComponent<KnowledgeDatabaseItemView>();
            }

            _itemViews[itemData]
                .SetMediator(_selectableItemsMediator)
                .Initialize(itemData, isNew);
            _selectableItemsMediator.Register(_itemViews[itemData]);

            // Re-sorts after each insert so the new view takes its place by Order and Id instead
            // of staying at the end.
            OrderItemViews();
        }

        public bool RemoveItem([NotNull] KnowledgeBase itemData)
        {
            if (!_itemViews.ContainsKey(itemData))
            {
                return false;
            }

            var itemView = _itemViews[itemData];
            _selectableItemsMediator.Unregister(_itemViews[itemData]);
            _itemsContainerManager.Remove(itemView.gameObject);
            _itemViews.Remove(itemData);

            OrderItemViews();

            // True means this removal emptied the section; an unknown Id returns false earlier,
            // without reordering.
            return _itemViews.Count < 1;
        }

        public void SetFoldoutState(bool foldout)
        {
            _foldoutButton.Value = foldout;
        }

        private void OnFoldout(bool foldout)
        {
            // Only opening broadcasts; folding sends nothing to unfold listeners.
            if (foldout)
            {
                _unfoldableSectionsMediator.BroadcastUnfold(_directoryData);
            }
        }

        private void SelectDirectory()
        {
            _selectableSectionsMediator.BroadcastSelect(_directoryData);
        }

        public void SetExclamationMark(bool show)
        {
            _animator.SetBool(ANIMATOR_PARAMETER_KEY_NEW, show);
        }

        public void SetActiveState(bool isActive)
        {
            _animator.SetBool(ANIMATOR_PARAMETER_KEY_ACTIVE, isActive);
        }

        private void OnEnable()
        {
            _disposables = new CompositeDisposable();

            _disposables.Add(_foldoutButton.OnValueChanged.Subscribe(OnFoldout));
            // Fires on every toggle, open or close, so folding a section also selects it.
            _disposables.Add(_foldoutButton.OnValueChanged.Subscribe(isOn => SelectDirectory()));
        }

        private void OnDisable()
        {
            // Subscriptions are disposed on every disable, but mediator unregistration happens
            // only after Initialize; clearing _initialized means a later enable does not
            // re-register, so Initialize must run again.
            Utils.DisposeAndSetNull(ref _disposables);

            if (!_initialized)
            {
                return;
            }

            // Entry views are unregistered here as well, since AddItem registered them through
            // this directory.
            _selectableItemsMediator.Unregister(_itemViews.Values.ToList());
            _selectableItemsMediator.Unregister(this);
            _selectableSectionsMediator.Unregister(this);
            _unfoldableFirstSectionMediator.Unregister(this);
            _initialized = false;
        }

        public void OnSelected(KnowledgeBase selectedItem)
        {
            // Highlights this section when the chosen entry belongs to it, matched by Id through
            // the comparer.
            SetActiveState(_itemViews.ContainsKey(selectedItem));
        }

        public void OnSelected(KnowledgeBaseSections selectedSection)
        {
            SetActiveState(_directoryData == selectedSection);
        }

        public void OnUnfolded(KnowledgeBaseSections unfoldedDirectory)
        {
            // Ignored unless this directory was initialized to select on fold-out and the unfolded
            // section is this one.
            if (!_selectFirstElementOnFolout
                || _directoryData != unfoldedDirectory)
            {
                return;
            }

            SelectFirstItem();
        }

        private void SelectFirstItem()
        {
            // Takes the first view, in dictionary enumeration order, whose GameObject is itself
            // active; with none active, nothing is selected.
            var firstItemView = _itemViews.Values.FirstOrDefault(itemView => itemView.gameObject.activeSelf);
            if (firstItemView != null)
            {
                firstItemView.Select();
            }
        }

        private void OrderItemViews()
        {
            // For example, entries (Order 2, Id 5), (Order 1, Id 9) and (Order 1, Id 3) are moved
            // last in turn as Id 3, Id 9, Id 5, which leaves that as their sibling order.
            var sortedKeys = _itemViews.Keys.OrderBy(item => item.Order).ThenBy(item => item.Id);

            foreach ( var item in sortedKeys )
            {
                _itemViews[item].transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Equality and hashing both use Id alone, so they agree on the same key.
        /// </summary>
        private class Comparer : IEqualityComparer<KnowledgeBase>
        {
            public bool Equals(KnowledgeBase x, KnowledgeBase y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(KnowledgeBase obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
