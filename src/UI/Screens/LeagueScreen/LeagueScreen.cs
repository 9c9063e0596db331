/*
 * Shows a league leaderboard with three tabs: the player's own league and the top players, both
 * loaded from the server as JSON and cached, and a list of all leagues built from local storage.
 * InitWithContext picks the starting tab, and OpenTabWithLoader either requests missing data or
 * goes straight to SelectTab. SelectTab rebuilds the virtual list through UpdateTabContent and
 * animates the rows in on the next frame. _selfIndex is set while the list is built and drives the
 * self panel's place digits, the first scroll target and the rank-change badge. That badge
 * compares _selfIndex with the index saved in PlayerPrefs on the previous opening. OnDisable
 * writes the current tab and scroll position back into the context so a later opening can restore
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using BaseScene;
using Common.Scheduler;
using JetBrains.Annotations;
using MiniJSON;
using ServerData;
using ServerSide;
using UI.Leauges;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightLoadingPvp;
using UI.Screens.FightPrepare.Coop;
using UIExtension.Controllers;
using UIExtension.Mono;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UI.Screens.LeagueScreen
{
    [UiScreen(Type = ScreenType.LeagueScreen)]
    public class LeagueScreen : VirtualList, IInitWithContext
    {
        /// <summary>
        /// Sent as data[top] in the best-league request.
        /// </summary>
        private const int TOP_LIMIT = 500;

        /// <summary>
        /// Per-tab inspector setup. AnimatorValue goes to the screen animator's ActiveTab, and
        /// ShowSelfPosition shows the self panel and insets the viewport by the panel's height.
        /// ItemPrefab becomes the list's row template before the adapter is set.
        /// </summary>
        [Serializable]
        public class TabInfo
        {
            public int AnimatorValue;
            public GameObject Button;
            public bool ShowSelfPosition;
            public TabType TabType;
            public GameObject ItemPrefab;
        }

        /// <summary>
        /// Widgets of the fixed panel that shows the player's own row; the height of its Transform
        /// is the inset applied to the viewport.
        /// </summary>
        [Serializable]
        public class SelfInfo
        {
            public List<Image> DigitImages;
            public Image Avatar;
            public Text Rating;
            public Text Name;
            public Image Flag;
            public RectTransform Transform;
        }

        public enum TabType
        {
            MyLeague,
            BestLeague,
            AllLeagues,
        }

        [SerializeField]
        private List<TabInfo> _tabs;

        [SerializeField]
        private SelfInfo _selfInfo;

        [SerializeField]
        private LeagueIcons _leagueDigitSettings;

        [SerializeField]
        private List<Text> _selfLeagueTitles;

        [SerializeField]
        private Text _diff;

        private Animator _animator;

        /// <summary>
        /// Parsed server responses; they are not cleared in OnDisable, so once set they are reused
        /// and later selections of the tab skip the request.
        /// </summary>
        private Dictionary<string, object> _myLeagueData;
        private Dictionary<string, object> _bestLeagueData;
        private TabInfo _currentTab;
        private UserInfo _userInfo;
        /// <summary>
        /// Zero-based row of the player in the player lists, or of the player's league in the
        /// all-leagues list; it is shown to the user as _selfIndex + 1.
        /// </summary>
        private int _selfIndex;
        private Storage _storage;
        private int _userLeague;
        private int _prevSelfIndex;
        private int _prevLeague;
        private TabInfo _prevTab;
        private LeagueScreenContext _context;
        /// <summary>
        /// Set by InitWithContext so ApplyRankState runs at most once per opening, on the first tab
        /// that gets selected.
        /// </summary>
        private bool _rankStatePending;

        /// <summary>
        /// Saves the tab and scroll position into the context for restoration. Clearing _currentTab
        /// keeps the next SelectTab from being skipped as a repeat of the same tab. Clearing
        /// _prevTab lets the first click after reopening play the switch sound.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (_context != null)
            {
                _context.CurrentTab = _currentTab;
                _context.Position = GetPosition();
            }

            _selfIndex = 0;
            _prevTab = _currentTab = null;
        }

        /// <summary>
        /// Requests a tab's data only when its cache is empty; otherwise, and always for
        /// AllLeagues, it selects the tab at once. The break inside each case leaves the switch so
        /// that SelectTab is reached. An exception while building the request or selecting the tab
        /// is logged and reported through OnLoadingError.
        /// </summary>
        private void OpenTabWithLoader(TabInfo tab, float? position = null)
        {
            try
            {
                var data = new Dictionary<string, string>
                    {
                        { "format", "js" },
                        { "action", "League:users" },
                    };

                // A MyLeague request carries the signed-in uid, and a BestLeague request carries
                // the top limit.
                switch (tab.TabType)
                {
                    case TabType.MyLeague:
                        if (_myLeagueData != null)
                        {
                            break;
                        }

                        data.Add("data[uid]", AuthServer.Get().Uid);
                        // The fetch path returns here without passing position on, so after a
                        // fetch SelectTab centres on the player's row instead of a restored
                        // position.
                        MakeApiRequest(tab, data);
                        return;
                    case TabType.BestLeague:
                        if (_bestLeagueData != null)
                        {
                            break;
                        }

                        data.Add("data[top]", TOP_LIMIT.ToString());
                        MakeApiRequest(tab, data);
                        return;
                }

                SelectTab(tab, position);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                OnLoadingError();
            }
        }

        /// <summary>
        /// Joins the pairs into a key=value query separated by '&amp;' on the auth server's domain
        /// and starts the download as a coroutine on this component.
        /// </summary>
        private void MakeApiRequest(TabInfo tab, Dictionary<string, string> data)
        {
            var uri = new UriBuilder("http://" + AuthServer.DomainName + "/proj/pub/client_api.php")
                {
                    Query = string.Join("&", data.Select(pair => pair.Key + "=" + pair.Value).ToArray()),
                };
            StartCoroutine(MakeAsyncRequest(uri.Uri.AbsoluteUri, tab));
        }

        /// <summary>
        /// Shows the loader keyed by this screen and waits for the download. On success it stores
        /// the parsed object under the tab's type and selects the tab, which hides the loader. On a
        /// network error it hides the loader and shows a notification through OnLoadingError.
        /// </summary>
        protected IEnumerator MakeAsyncRequest(string url, TabInfo tab)
        {
            LoaderScreenController.ShowLoader(this);
            var www = new WWW(url);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                var response = Json.Deserialize(www.text) as Dictionary<string, object>;
                switch (tab.TabType)
                {
                    case TabType.MyLeague:
                        _myLeagueData = response;
                        break;
                    case TabType.BestLeague:
                        _bestLeagueData = response;
                        break;
                }
                SelectTab(tab);
            }
            else
            {
                OnLoadingError();
            }
        }

        /// <summary>
        /// Bound to the tab buttons; finds the TabInfo whose Button is the clicked object. The
        /// switch sound plays only when this tab differs from the one clicked last, even while its
        /// data request is still pending.
        /// </summary>
        [UsedImplicitly]
        public void OnTabButtonClick(GameObject tabButton)
        {
            var tabInfo = _tabs.Find(delegate(TabInfo info)
                {
                    return info.Button == tabButton;
                });
            OpenTabWithLoader(tabInfo);

            if (tabInfo != _prevTab)
            {
                CommandsStreams.Main.OnNext<SoundManager.ActionE>("SoundManager.EventSoundAction",
                                                                  SoundManager.ActionE.LeagueTabSwitch);
            }

            _prevTab = tabInfo;
        }

        /// <summary>
        /// Releases this screen's loader handle and shows the localized network-error notice; the
        /// current tab is left unchanged.
        /// </summary>
        private void OnLoadingError()
        {
            LoaderScreenController.HideLoader(this);
            Notification.Show(GeneratorUtils.GetPhrase(_storage, "LeagueNetworkError"),
                              Notification.NotificationScreenType.Notification);
        }

        /// <summary>
        /// Returns at once if the tab is already shown. Otherwise it sets the tab and screen
        /// animators, insets the viewport, and shifts the scroll rect 10000 units right so the
        /// rebuilt list stays off screen. One frame later it shifts the list back and scrolls to
        /// the given position or centres near the player's row. It then plays the entry movement on
        /// the visible rows and sets their alpha to 1 when that finishes.
        /// </summary>
        private void SelectTab(TabInfo tabInfo, float? positon = null)
        {
            if (_currentTab == tabInfo)
            {
                return;
            }


            LoaderScreenController.HideLoader(this);

            _currentTab = tabInfo;
            _tabs.ForEach(info => info.Button.GetComponent<Animator>().SetBool("isSelected", info == tabInfo));
            _animator.SetInteger("ActiveTab", tabInfo.AnimatorValue);
            _animator.SetBool("isShowingMe", tabInfo.ShowSelfPosition);

            var viewportTransform =
                ScrollRect.GetComponent<ScrollRectSnap>().viewport.transform as RectTransform;
            // offsetMin.y raises the viewport's bottom edge by the self panel's height so the last
            // rows are not covered by the panel; tabs without the panel use the full height.
            viewportTransform.offsetMin = Vector2.up * (tabInfo.ShowSelfPosition ? _selfInfo.Transform.rect.height : 0);

            var invisibleOffset = Vector3.right * 10000;
            ScrollRect.position += invisibleOffset;
            SetPosition(0);

            UpdateTabContent(tabInfo);
            // Must follow UpdateTabContent, which sets _selfIndex for this tab.
            ApplyRankState();

            // Runs one frame later through the scheduler stream; until then the list stays shifted
            // off screen.
            var action = ScheduledActionFactory.CreateNextFrameAction(() =>
                {
                    ScrollRect.position -= invisibleOffset;

                    if (positon != null)
                    {
                        SetPosition((float) positon);
                    }
                    else
                    {
                        JumpToItemCenter(_selfIndex + 1);
                    }

                    GetComponent<ListItemsMovement>()
                        .PerformMovement(CullVisibleItems(), () =>
                            {
                                foreach (var itemTransform in VisibleItemsTransform)
                                {
                                    var canvasGroup = itemTransform.GetComponent<CanvasGroup>();
                                    if (canvasGroup != null)
                                    {
                                        canvasGroup.alpha = 1;
                                    }
                                }

                                ScrollRect.GetComponent<ScrollRectSnap>().ResetOnEnable = false;
                            });
                });
            CommandsStreams.Main.OnNext<IScheduledAction>("SchedulerBehaviour.ScheduleAction", action);
        }

        /// <summary>
        /// Lazy query, evaluated when PerformMovement enumerates it. It keeps rows whose world
        /// rectangle overlaps the viewport's and orders them top to bottom by descending local y.
        /// </summary>
        private IEnumerable CullVisibleItems()
        {
            var viewportRect = GetWorldRect(ScrollRect.GetComponent<ScrollRect>().viewport);

            return VisibleItemsTransform
                .Where(item =>
                    {
                        var itemRect = GetWorldRect(item.GetComponent<RectTransform>());

                        return viewportRect.Overlaps(itemRect);
                    })
                .OrderByDescending(item => item.localPosition.y);
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        /// are the min and max of an axis-aligned world rectangle.
        /// </summary>
        private Rect GetWorldRect(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        /// <summary>
        /// The current tab decides the row type, so the adapter set for a tab and its ItemPrefab
        /// must match: Leagues go with LeagueStorageRow and row data goes with LeagueUserRow. The
        /// as casts give null on a mismatch.
        /// </summary>
        protected override void UpdateItem(GameObject go, object data)
        {
            if (_currentTab.TabType == TabType.AllLeagues)
            {
                go.GetComponent<LeagueStorageRow>().Init(data as Leagues, _userLeague);
            }
            else
            {
                go.GetComponent<LeagueUserRow>().Init(data as LeagueRowDataAdapter.LeagueRowData);
            }
        }

        /// <summary>
        /// Only the two player lists refresh the self panel; the all-leagues tab leaves it
        /// untouched, and an unknown tab type throws.
        /// </summary>
        private void UpdateTabContent(TabInfo tabInfo)
        {
            switch (tabInfo.TabType)
            {
                case TabType.MyLeague:
                    UpdateAdapterDataWithLeagueList(tabInfo, _myLeagueData);
                    UpdateSelfInfo();
                    break;
                case TabType.BestLeague:
                    UpdateAdapterDataWithLeagueList(tabInfo, _bestLeagueData);
                    UpdateSelfInfo();
                    break;
                case TabType.AllLeagues:
                    UpdateAdapterDataWithStorageLeagues(tabInfo);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateSelfInfo()
        {
            _selfInfo.Avatar.sprite = _storage.Avatars[_userInfo.AvatarId.CurrentValue].LoadSprite();
            _selfInfo.Name.text = _userInfo.Name.CurrentValue;
            _selfInfo.Flag.sprite =
                FlagUtils.GetFlagSprite(_userInfo.Country.CurrentValue, Network.Groups.Blue);
            _selfInfo.Rating.text = _userInfo.Rating.CurrentValue.ToString();
            // Place digits are one-based: a _selfIndex of 0 shows place 1.
            _leagueDigitSettings.SetPlaceDigits(_selfIndex + 1, _selfInfo.DigitImages);
        }

        /// <summary>
        /// Lists storage leagues in the dictionary's value order. _selfIndex becomes the row whose
        /// id and division match the user's current league, or -1 if none matches.
        /// </summary>
        private void UpdateAdapterDataWithStorageLeagues(TabInfo tabInfo)
        {
            var leagues = _storage.Leagues.Values.ToList();
            Item = tabInfo.ItemPrefab;

            var userLeague = _userInfo.GetCurrentLeague();
            _selfIndex = leagues.FindIndex(league => league.Id == userLeague.Id && league.Division == userLeague.Division);
            SetPosition(0);

            SetAdapter(new LeagueListStorageAdapter(leagues));
        }

        /// <summary>
        /// Expects a response of the form data.list, with each entry holding uid, rating, avatar,
        /// level, country and name. A missing key throws at the indexers, and a different type
        /// throws at the casts. Rows are ordered by LeaguePlayerOrderer and given zero-based places
        /// in that order. The row whose uid equals the signed-in uid sets _selfIndex, which stays 0
        /// when there is no such row.
        /// </summary>
        private void UpdateAdapterDataWithLeagueList(TabInfo tabInfo, Dictionary<string, object> dataSource)
        {
            var data = (Dictionary<string, object>) dataSource["data"];
            var list = (List<object>) data["list"];
            var items = new List<LeagueRowDataAdapter.LeagueRowData>();

            var myUid = AuthServer.Get().Uid.ToInt();

            foreach (var item in list)
            {
                var pair = item as Dictionary<string, object>;

                var uid = JsonUtils.JsonGetString("uid", pair).ToInt();
                items.Add(new LeagueRowDataAdapter.LeagueRowData
                    {
                        Uid = uid,
                        Rating = JsonUtils.JsonGetString("rating", pair).ToInt(),
                        Avatar = JsonUtils.JsonGetString("avatar", pair).ToInt(),
                        Level = JsonUtils.JsonGetString("level", pair).ToInt(),
                        Country = JsonUtils.JsonGetString("country", pair),
                        Name = JsonUtils.JsonGetString("name", pair),
                        SelfRow = myUid == uid
                    });
            }

            items = LeaguePlayerOrderer.Order(items).ToList();

            var place = 0;
            _selfIndex = 0;
            foreach (var rowData in items)
            {
                rowData.Place = place++;
                if (rowData.SelfRow)
                {
                    // For example, if the player lands in the third sorted row, Place is 2 and
                    // _selfIndex is 2, displayed as place 3.
                    _selfIndex = items.IndexOf(rowData);
                }
            }

            Item = tabInfo.ItemPrefab;
            SetAdapter(new LeagueRowDataAdapter(items));
        }

        /// <summary>
        /// Caches the animator, user info and storage on first use, then stores the user's current
        /// league under LeaguePrevNumber. If a previous league was stored and differs, the saved
        /// row index is reset to -1, so ApplyRankState shows no movement across a league change.
        /// </summary>
        public void InitWithContext(object context)
        {
            _animator = _animator ?? (_animator = GetComponent<Animator>());
            _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
            _storage = _storage ?? (_storage = Storage.GetStorage());
            _userLeague = _userInfo.GetSkill("LEAGUE").CurrentValue;
            _prevLeague = PlayerPrefs.GetInt("LeaguePrevNumber", -1);


            if (_prevLeague != -1 && _userLeague != _prevLeague)
            {
                PlayerPrefs.SetInt("LeaguePrevIndex", -1);
            }

            PlayerPrefs.SetInt("LeaguePrevNumber", _userLeague);
            PlayerPrefs.Save();

            // Needs a storage league whose League equals the user's; Find returns null otherwise,
            // and reading Title would throw.
            var title = _storage.Leagues.Values.ToList()
                .Find(leagues => leagues.League == _userLeague).Title;
            _selfLeagueTitles.ForEach(item => item.text = title);

            // Defaults to the first configured tab with no position; a context restores the tab
            // and position that OnDisable saved.
            var tabInfo = _tabs[0];
            float? position = null;
            if (context != null)
            {
                _context = context.GetFromContext<LeagueScreenContext>();
                if (_context.CurrentTab != null)
                {
                    tabInfo = _context.CurrentTab;
                }

                position = _context.Position;
            }

            // Set before opening so that the first SelectTab, after filling _selfIndex, evaluates
            // the rank change.
            _rankStatePending = true;
            OpenTabWithLoader(tabInfo, position);
        }

        /// <summary>
        /// Compares this opening's _selfIndex with the value saved last time and stores the new
        /// one. MeState 0 means no saved value or no change, 1 means a smaller index (higher on the
        /// list) and 2 a larger one, with _diff showing the distance. Example: saved 7 and now 4
        /// gives MeState 1 and _diff 3.
        /// </summary>
        private void ApplyRankState()
        {
            if (!_rankStatePending)
            {
                return;
            }

            _rankStatePending = false;

            // Runs once per opening, when the first tab is selected, so _selfIndex holds that
            // tab's value even after a network fetch.
            _prevSelfIndex = PlayerPrefs.GetInt("LeaguePrevIndex", -1);

            if (_prevSelfIndex != _selfIndex)
            {
                PlayerPrefs.SetInt("LeaguePrevIndex", _selfIndex);
                PlayerPrefs.Save();
            }

            if (_prevSelfIndex == -1 || _selfIndex == _prevSelfIndex)
            {
                _animator.SetInteger("MeState", 0);
            }
            else
            {
                _animator.SetInteger("MeState", _selfIndex < _prevSelfIndex ? 1 : 2);
                _diff.text = Mathf.Abs(_selfIndex - _prevSelfIndex).ToString();
            }
        }

        /// <summary>
        /// Centres the list on the row at _selfIndex, without the + 1 that SelectTab adds when a
        /// tab is first shown.
        /// </summary>
        public void OnSelfRowClick()
        {
            JumpToItemCenter(_selfIndex);
        }
    }

    /// <summary>
    /// Carries the tab and scroll position between openings: OnDisable writes it and
    /// InitWithContext reads it. A null Position makes SelectTab centre on the player's row.
    /// </summary>
    public class LeagueScreenContext
    {
        public LeagueScreen.TabInfo CurrentTab { get; set; }
        public float? Position { get; set; }
    }
}
