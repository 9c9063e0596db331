/*
 * Drives the patrol screen for one globe sector. It lists the companions and companion offers that
 * can patrol there, and shows the sector's rewards, title, picture, patrolling count and timer. It
 * also keeps the animator State in step with the selection. InitWithContext must run first: it
 * stores the PatrolInfo, subscribes to the events that PatrollingCompanionsListItem rows publish
 * and to companion changes, then builds the list. UpdateList turns PrepareListItems' result into
 * rows and picks a default selection, and OnItemSelected pushes the choice into each ListItem's
 * IsSelected, which the rows observe. Subscriptions are dropped in OnDisable and rebuilt only by
 * the next InitWithContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using static ServerData.GlobeSectors;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Screens.SpecialOffers;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using static Assets.Scripts.Common.Utils;

namespace UI.Screens.Patrol
{
    [UiScreen(Type = ScreenType.PatrolInfo)]
    public class PatrollingCompanionsList : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Keys on CommandsStreams.Main: rows publish their ListItem under the first two, and the
        /// refresh key carries no payload.
        /// </summary>
        public const string EVENT_ITEM_SELECTED = "PatrollingCompanionsList.ItemSelected";
        public const string EVENT_ITEM_CLICKED = "PatrollingCompanionsList.ItemClicked";
        public const string EVENT_REFRESH_COMPANIONS_LIST = "PatrollingCompanionsList.RefreshList";

        #region fields

        [SerializeField] private ContainerManager _rewards;
        [SerializeField] private Text _title;
        [SerializeField] private MissionInfoImage _background;
        [SerializeField] private Text _timer;
        [SerializeField] private Text _patrollingCount;
        [SerializeField] private ScrollRectSnap _scroll;
        [SerializeField] private ContainerManager _companionsManager;

        /// <summary>
        /// Maps a companion Id to its row GameObject and leaves out padding rows, so a lookup here
        /// also tells whether an entry currently has a row.
        /// </summary>
        private readonly Dictionary<int, GameObject> _listObjects = new Dictionary<int, GameObject>();

        private Animator _animator;
        public const string ANIM_BOOL_IS_SHOW_ARROWS = "isShowArrows";
        public const string ANIM_INT_STATE = "State";
        private bool _showRewards;
        private UserInfo _userInfo;
        private PatrolInfo _patrolInfo;
        private IDisposable _subscriptions;
        private Storage _storage;
        /// <summary>
        /// _items holds the real entries of the last build without padding. _lastSelected is the
        /// entry kept selected across rebuilds.
        /// </summary>
        private List<ListItem> _items;
        private ListItem _lastSelected;

        #endregion

        #region Properties

        public Animator Animator
        {
            get { return _animator ? _animator : (_animator = GetComponent<Animator>()); }
        }

        public bool IsShowArrows
        {
            get {return Animator.GetBool(ANIM_BOOL_IS_SHOW_ARROWS);}
            set {Animator.SetBool(ANIM_BOOL_IS_SHOW_ARROWS, value);}
        }

        public StateE State
        {
            get {return (StateE)Animator.GetInteger(ANIM_INT_STATE);}
            set {Animator.SetInteger(ANIM_INT_STATE, (int)value);}
        }

        #endregion

        [UsedImplicitly]
        public void ToggleView()
        {
            StartWaitForEndOfFrameCoroutine(this, () => UpdateRewardsInfoState(!_showRewards));
        }

        public void InitWithContext(object context)
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = _storage ?? (_storage = Storage.GetStorage());

            var patrolInfo = context.GetFromContext<PatrolInfo>();

            // A different sector may not list the remembered companion, so the selection is
            // forgotten; a null PatrolInfo returns below and leaves the previous subscriptions in
            // place.
            if (_patrolInfo != null && patrolInfo != null && patrolInfo.GlobeSector.Id != _patrolInfo.GlobeSector.Id)
            {
                _lastSelected = null;
            }
            _patrolInfo = patrolInfo;

            if (_patrolInfo == null) return;

            // Old subscriptions are disposed first so that a repeated init does not handle each
            // event twice.
            _subscriptions.DisposeAndSetNull();
            _subscriptions = new CompositeDisposable
                             {
                                 CommandsStreams.Main.Subscribe<ListItem>(EVENT_ITEM_SELECTED, OnItemSelected),
                                 CommandsStreams.Main.Subscribe<ListItem>(EVENT_ITEM_CLICKED, OnItemClicked),
                                 CommandsStreams.Main.Subscribe(EVENT_REFRESH_COMPANIONS_LIST, OnRefreshList),
                                 _userInfo.Companions.Subscribe(OnCompanionsUpdate),
                                 _userInfo.PatrollingCount.Get(patrolInfo.GlobeSector.Id).Subscribe(count =>
                                                                                                    {
                                                                                                        _patrollingCount.text = count.ToString();
                                                                                                    }),
                             };

            // The screen starts in the companions view, and that call also schedules a refresh.
            SetRewards(_patrolInfo.GlobeSector.Id);
            UpdateRewardsInfoState(false);

            var mission = _patrolInfo.GlobeSector.MissionId;
            _title.text = mission.GetPatrolTitle();
            _background.SetSprite(AtlasManager.Load(mission.Picture));

            UpdateList();
        }

        /// <summary>
        /// Rebuilds after a change to the user's companions, but only while visible and once
        /// something has been selected. The selection is captured first because UpdateList may
        /// replace _lastSelected with its default pick. The rebuild runs later through a coroutine,
        /// and the captured entry is reselected only if its companion still has a row.
        /// </summary>
        private void OnCompanionsUpdate(ReactiveListCommand command, CompanionInfo[] infos)
        {
            if(!this.gameObject.activeInHierarchy || _lastSelected == null) return;

            var item = _lastSelected;

            StartCoroutine(CreateEnumerator(() =>
                                            {
                                                UpdateList();
                                                if(!_listObjects.ContainsKey(item.CompanionInfo.Id)) return;
                                                if (_items.Count >= 3)
                                                {
                                                    JumpToItem(item);
                                                }
                                                OnItemSelected(item);
                                            },
                                            1));
        }

        private void OnRefreshList()
        {
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }
            // Captured before the rebuild, because UpdateList may overwrite _lastSelected with its
            // default pick.
            var lastSelected = _lastSelected;
            UpdateList();
            if(lastSelected == null) return;
            // Below three entries the scroller is switched off, and JumpToItem would switch it
            // back on, so the jump is skipped.
            if (_items.Count >= 3)
            {
                JumpToItem(lastSelected);
            }
            OnItemSelected(lastSelected);
        }

        /// <summary>
        /// With three or more entries, arrows and the scroller are turned on and a null is added at
        /// each end. These nulls become hidden stub rows, so the first and last real entries can
        /// reach the middle slot. An empty result only sets WithoutCompanions and leaves the old
        /// rows as they were.
        /// </summary>
        private void UpdateList()
        {
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }

            _items = PrepareListItems();

            if (_items.Count <= 0)
            {
                State = StateE.WithoutCompanions;
                return;
            }

            var showArrows = _items.Count >= 3;
            IsShowArrows = showArrows;
            _scroll.enabled = showArrows;

            var list = new List<ListItem>();
            if (showArrows)
            {
                list.Add(null);
            }
            list.AddRange(_items);
            if (showArrows)
            {
                list.Add(null);
            }
            const ListItem.TypeE ti = ListItem.TypeE.FreeCompanion;
            // The default pick is the first FreeCompanion, else the first Offer, else the first
            // entry. Example: [PatrollingCompanion A, Offer B, FreeCompanion C] moves from A to B,
            // then to C, after which any further pass breaks at once.
            var selectedIndex = _items.First();

            for (var i = 0; i < _items.Count; i++)
            {
                var type = selectedIndex.Type.CurrentValue;
                if (type == ti) break;
                var element = _items[i];
                var elementType = element.Type.CurrentValue;
                if (elementType == ti || type != ListItem.TypeE.Offer && elementType == ListItem.TypeE.Offer)
                {
                    selectedIndex = element;
                }
            }

            // The default is applied only if something can be hired or sent, or if the lone entry
            // is the companion already patrolling this sector. Otherwise no new selection is made
            // and the state falls back to SelectedFreeCompanion.
            var selectedSomething = _items.Any(item => item.Type.CurrentValue.IsOneOf(ListItem.TypeE.FreeCompanion, ListItem.TypeE.Offer));
            var isSelectedBusySelfSector = selectedIndex.Type.CurrentValue == ListItem.TypeE.PatrollingCompanion && selectedIndex.CompanionInfo.PointId.CurrentValue == _patrolInfo.GlobeSector.Id && _items.Count == 1;
            if (selectedSomething || isSelectedBusySelfSector)
            {
                OnItemSelected(selectedIndex);
            }
            else
            {
                State = StateE.SelectedFreeCompanion;
            }
            // OnItemSelected above ran against the previous rows. The map is rebuilt here, and
            // every row, stub or not, gets the viewport and PatrolInfo.
            _listObjects.Clear();
            _companionsManager.Clear();
            _companionsManager.FillWithItems(list, (listItem, go) =>
                                                   {
                                                       if (listItem != null)
                                                       {
                                                           _listObjects.SetValueAlways(listItem.CompanionInfo.Id, go);
                                                       }
                                                       var behaviour = go.GetComponent<PatrollingCompanionsListItem>();
                                                       behaviour.Initialize(listItem, _scroll.transform as RectTransform, _patrolInfo);
                                                   });

            if (showArrows)
            {
                JumpToItem(selectedIndex);
            }
            else
            {
                var trans = _companionsManager.Container.transform as RectTransform;
                trans.anchoredPosition = trans.anchoredPosition.ChangeX(0);
            }
        }

        /// <summary>
        /// Scrolls so the entry sits in the second slot, the one after the leading stub, using its
        /// own row width as the step for every slot. The position is applied later through a
        /// coroutine while the scroller is off. Example: width 200 and sibling index 3 give x = (1
        /// - 3) * 200 = -400; the first real entry, index 1, gives 0.
        /// </summary>
        public void JumpToItem(ListItem item)
        {
            if (!_listObjects.ContainsKey(item.CompanionInfo.Id))
            {
                return;
            }
            var go = _listObjects[item.CompanionInfo.Id];
            var rect = go.transform as RectTransform;
            var container = go.transform.parent as RectTransform;
            if (rect == null || container == null) return;
            _scroll.enabled = false;
            StartCoroutine(CreateEnumerator(() =>
                                            {
                                                var size = rect.sizeDelta.x;
                                                var siblingIndex = rect.GetSiblingIndex();
                                                var newX = (1 - siblingIndex) * size;
                                                container.anchoredPosition = container.anchoredPosition.ChangeX(newX);
                                                _scroll.JumpToPosition(container.anchoredPosition);
                                                _scroll.ResetScrollOnEnable = false;
                                                _scroll.enabled = true;
                                            },
                                            1));
        }

        /// <summary>
        /// Offers map to SelectedOfferCompanion, a companion patrolling this sector maps to
        /// SelectedBusyCompanion, and anything else maps to SelectedFreeCompanion, including a
        /// companion patrolling elsewhere. The IsSelected flags are pushed at once if the entry's
        /// row exists and is active; otherwise they are pushed later through a coroutine.
        /// </summary>
        private void OnItemSelected(ListItem selectedItem)
        {
            if (selectedItem == null)
            {
                State = StateE.WithoutCompanions;
                return;
            }
            _lastSelected = selectedItem;

            State = (_lastSelected.Type.CurrentValue == ListItem.TypeE.Offer)
                        ? StateE.SelectedOfferCompanion
                        : ((_lastSelected.CompanionInfo.IsPatrolling.CurrentValue && _patrolInfo.GlobeSector.Id == _lastSelected.CompanionInfo.PointId.CurrentValue)
                               ? StateE.SelectedBusyCompanion
                               : StateE.SelectedFreeCompanion);

            if (_listObjects.ContainsKey(selectedItem.CompanionInfo.Id) && _listObjects[selectedItem.CompanionInfo.Id].activeInHierarchy)
            {
                UpdateSelectedItem();
            }
            else
            {
                StartCoroutine(CreateEnumerator(UpdateSelectedItem, 1));
            }
        }

        /// <summary>
        /// Sets IsSelected true on every entry whose companion Id matches the selection and false
        /// on the rest; each row reacts by changing its own animator state.
        /// </summary>
        private void UpdateSelectedItem()
        {
            if(_lastSelected == null) return;
            foreach (var item in _items)
            {
                item.IsSelected.OnNext(_lastSelected.CompanionInfo.Id == item.CompanionInfo.Id);
            }
        }

        /// <summary>
        /// Offers open their details, and a patrolling companion opens the cancel popup. A free
        /// companion is sent a patrol command for this sector through the server command stream,
        /// and the list is refreshed when the command succeeds; Unknown does nothing.
        /// </summary>
        private void OnItemClicked(ListItem clickedItem)
        {
            switch (clickedItem.Type.CurrentValue)
            {
                case ListItem.TypeE.Offer:
                    clickedItem.Offer.OpenDetailsScreen();
                    break;
                case ListItem.TypeE.PatrollingCompanion:
                    CancelPatrolPopUp.Show(clickedItem.CompanionInfo);
                    break;
                case ListItem.TypeE.FreeCompanion:
                    var command = new DoCompanionPatrolCommand(clickedItem.CompanionInfo.Id, _patrolInfo.GlobeSector.Id);
                    CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                    command.OnSuccess = (info) => OnRefreshList();
                    break;
            }
        }

        /// <summary>
        /// One entry: a companion the user owns, or a special offer for one. Type and IsSelected
        /// are observable so rows can react.
        /// </summary>
        public class ListItem
        {
            public readonly UnityBehavior<bool> IsSelected = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<TypeE> Type = new UnityBehavior<TypeE>(TypeE.Unknown);

            public ListItem(SpecialOfferInfo offer)
            {
                Offer = offer;
                // Builds a companion record from the Id of the first bonus item, so offers are
                // keyed and de-duplicated by companion Id like owned companions.
                CompanionInfo = new CompanionInfo(offer.StorageOffer.Bonus[0].DataAsItem().Id, null, null);
                Type.OnNext(TypeE.Offer);
            }

            public ListItem(CompanionInfo userCompanion)
            {
                CompanionInfo = userCompanion;
                // The type is fixed from IsPatrolling at construction; later patrol changes show
                // up only after a rebuild.
                Type.OnNext(userCompanion.IsPatrolling.CurrentValue ? TypeE.PatrollingCompanion : TypeE.FreeCompanion);
            }

            public CompanionInfo CompanionInfo { get; private set; }

            public SpecialOfferInfo Offer { get; set; }

            public enum TypeE
            {
                Offer,
                PatrollingCompanion,
                FreeCompanion,
                Unknown
            }
        }

        /// <summary>
        /// Written as the screen animator's State integer, so changing a number changes which
        /// animator state is entered.
        /// </summary>
        public enum StateE
        {
            SelectedOfferCompanion = 1,
            SelectedFreeCompanion = 2,
            SelectedBusyCompanion = 3,
            WithoutCompanions = 0,
            ShowRewardsMode = 4,
        }

        /// <summary>
        /// While the sector has a patrol, only the companion patrolling there is listed. Otherwise
        /// the user's current Companion is left out, and the list holds companions on patrol by
        /// level, then active offers whose companion is not yet listed, then idle companions not
        /// yet listed, by level. Example: patrolling levels 5 and 2, one offer and one idle
        /// companion give [level 2, level 5, offer, idle].
        /// </summary>
        private List<ListItem> PrepareListItems()
        {
            var items = new List<ListItem>();
            if (_patrolInfo.IsPatrolling.CurrentValue)
            {
                var companion = _userInfo.Companions.Find(info => info.IsPatrolling.CurrentValue && info.PointId.CurrentValue == _patrolInfo.GlobeSector.Id);
                items.Add(new ListItem(companion));
            }
            else
            {
                var usedId = _userInfo.Companion.Id;
                var busyCompanionInfos = _userInfo.Companions.FindAll(info => info.Id != usedId && info.IsPatrolling.CurrentValue);
                if (busyCompanionInfos.Count > 0)
                {
                    items.AddRange(busyCompanionInfos.ConvertAll(userCompanion => new ListItem(userCompanion)).OrderBy(item => item.CompanionInfo.Level));
                }

                var offersList = _userInfo.SpecialOffers.Offers.FindAll(info => info.IsActive && info.StorageOffer.IsCompanionBonus() && items.All(listItem => listItem.CompanionInfo.Id != info.StorageOffer.GetItemFromBonus().TypeAsCompanion().Id));
                if (offersList.Count > 0)
                {
                    items.AddRange(offersList.ConvertAll(offer => new ListItem(offer)));
                }
                var availableCompanionInfos = _userInfo.Companions.FindAll(info => info.Id != usedId && !info.IsPatrolling.CurrentValue && items.All(listItem => listItem.CompanionInfo.Id != info.Id));
                if (availableCompanionInfos.Count > 0)
                {
                    items.AddRange(availableCompanionInfos.ConvertAll(userCompanion => new ListItem(userCompanion)).OrderBy(item => item.CompanionInfo.Level));
                }
            }
            return items;
        }

        /// <summary>
        /// Leaving the rewards view sets SelectedFreeCompanion only for the moment; the scheduled
        /// refresh restores the state that matches the selection.
        /// </summary>
        private void UpdateRewardsInfoState(bool showRewards)
        {
            _showRewards = showRewards;
            if (_showRewards)
            {
                State = StateE.ShowRewardsMode;
            }
            else
            {
                State = StateE.SelectedFreeCompanion;
                StartCoroutine(CreateEnumerator(OnRefreshList, 1));
            }
        }

        /// <summary>
        /// Both slots need element lists, or the reward strip is left unchanged. Union drops
        /// elements that compare equal, and the result is ordered from the highest GetRewardOrder
        /// down.
        /// </summary>
        private void SetRewards(int pointId)
        {
            var reward = _storage.GlobeSectors[pointId].Stash.Reward;
            if (reward.Slot1 == null || reward.Slot1.Elements == null || reward.Slot2 == null || reward.Slot2.Elements == null) return;
            var union = reward.Slot1.Elements.Union(reward.Slot2.Elements);
            var ordered = union.OrderByDescending(GetRewardOrder);
            _rewards.Clear();
            _rewards.FillWithItems(ordered, (bonusElement, go) => go.GetComponent<MultiOfferScreenRewardItem>().Initialize(bonusElement));
        }

        /// <summary>
        /// Ranks rewards as gems 5, premium 4, non-battle item 3, battle item 2, other money 1, and
        /// anything else 0, adding 6 if special. Since 6 exceeds the top base rank, every special
        /// reward sorts ahead of every plain one: special non-gem money scores 7 and beats plain
        /// gems at 5.
        /// </summary>
        private int GetRewardOrder(IReward reward)
        {
            var specialBonus = reward.Special? 6 : 0;
            if (reward.Money != null && reward.Money.Code == AdminInfo.MONEY_CODE_GEM)
            {
                return specialBonus + 5;
            }
            if (reward.Premium != null)
            {
                return specialBonus + 4;
            }
            if (reward.Item != null && ! reward.Item.IsBattleItem())
            {
                return specialBonus + 3;
            }
            if (reward.Item != null)
            {
                return specialBonus + 2;
            }
            if (reward.Money != null)
            {
                return specialBonus + 1;
            }
            return specialBonus + 0;
        }

        /// <summary>
        /// While the sector is patrolled, the timer is rewritten every frame from the companion
        /// whose point is this sector.
        /// </summary>
        private void Update()
        {
            if (_patrolInfo == null || !_patrolInfo.IsPatrolling.CurrentValue) return;
            var companion = _userInfo.Companions.Find(c => c.PointId.CurrentValue == _patrolInfo.GlobeSector.Id);
            _timer.text = companion.PatrolDuration.ToHoursMinutesSecondsTimerString();
        }

        private void OnDisable()
        {
            _subscriptions.DisposeAndSetNull();
        }
    }
}
