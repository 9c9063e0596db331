/*
 * Shows the tournament panel of the globe. It maps the server-side state of the tournament sector
 * to one of five animator states and fills the title, rewards and a countdown; while the user is
 * playing or results are pending, it also fills a five-row slice of the standings around the user.
 * OnEnable caches user data and storage and subscribes to tournament money and to
 * "TournamentInfo.EventUpdated", which rebuilds the view through UpdateView. UpdateView sets
 * _timerFinishTime, and Update counts it down each frame and calls UpdateView again once it
 * passes. WhenActualTableRecieved and FillRewards are static and are also used by
 * TournamentRatingTable.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using RSG;
using ServerSide;
using ServerSide.Commands;
using ServerData;
using TMPro;
using UI.Screens;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.SpecialOffers;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Yarx.Extentions;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Tournament
{
    [UiScreen(Type = ScreenType.TournamentGlobeView)]
    public class TournamentGlobeView : MonoBehaviour, IInitWithContext, IPointerClickHandler
    {
        /// <summary>
        /// Values are written to the animator's "State" integer by casting, so Waiting is 0 through
        /// Unreachable 4. Reordering them changes which animator state each case selects.
        /// </summary>
        public enum StateE
        {
            Waiting,
            Registration,
            Active,
            Calculating,
            Unreachable
        }

        [SerializeField] private Text _title;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private Text _timer;
        [SerializeField] private SetPhrase _battleCount;
        [SerializeField] private Text _currentMoney;
        [SerializeField] private Text _distanceLabel;
        [SerializeField] private Image _currencyIcon;
        [SerializeField] private ContainerManager _rewards;
        [SerializeField] private ContainerManager _players;
        [SerializeField] private GameObject _loader;
        [SerializeField] private TournamentContrabandButton _tournamentContrabandButton;

        /// <summary>
        /// Hash of the animator integer parameter that State reads and writes.
        /// </summary>
        private static readonly int ANIM_INT_STATE = Animator.StringToHash("State");

        private Animator _animator;

        private ServerSide.UserInfo _userInfo;

        /// <summary>
        /// Most reward items shown for the first place in FillRewards.
        /// </summary>
        private const int ROW_BONUSES_LIMIT = 3;
        /// <summary>
        /// Number of standings rows shown by FillPlayers.
        /// </summary>
        private const int ROWS_LIMIT = 5;
        /// <summary>
        /// Money type code whose count and icon are shown in _currentMoney and _currencyIcon.
        /// </summary>
        private const int TOURNAMENT_MONEY_TYPE = 21;

        public Animator Animator
        {
            // Looks up the Animator once and caches it; Unity's object truth test makes it look
            // again if the cached one was destroyed.
            get { return _animator ? _animator : _animator = GetComponent<Animator>(); }
        }

        public StateE State
        {
            get { return (StateE) Animator.GetInteger(ANIM_INT_STATE); }
            set { Animator.SetInteger(ANIM_INT_STATE, (int) value); }
        }

        private ServerData.Storage _storage;
        /// <summary>
        /// DateTime.MinValue means no countdown; Update does nothing while it holds this value.
        /// </summary>
        private DateTime _timerFinishTime = DateTime.MinValue;

        /// <summary>
        /// Context is ignored. UpdateView relies on _userInfo and _storage, which OnEnable sets.
        /// </summary>
        public void InitWithContext(object context)
        {
            UpdateView();
        }

        private void OnEnable()
        {
            // Kept across enables, so later enables reuse the first user info and storage.
            _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
            _storage = _storage ?? (_storage = Storage.GetStorage());
            this._userInfo.GetMoney(TOURNAMENT_MONEY_TYPE).Count.Subscribe(OnTournamentMoneyUpdate).WhileEnabled(this);
            CommandsStreams.Main.Subscribe("TournamentInfo.EventUpdated", () =>
            {
                UpdateView();
            }).WhileEnabled(this);
        }

        private void OnTournamentMoneyUpdate(int value)
        {
            // First expects storage to hold a money type with this code; the icon is reloaded on
            // every count change.
            var item = _storage.MoneyTypes.Values.First(type => type.Code == TOURNAMENT_MONEY_TYPE);
            _currencyIcon.sprite = item.LoadSmallIconSprite();
            _currentMoney.text = value.ToString();
        }

        /// <summary>
        /// Rebuilds the view from scratch. It resets the countdown and lets each state case set it
        /// again, so Active and Calculating leave the timer stopped.
        /// </summary>
        private void UpdateView(bool updateRewards = true)
        {
            _tournamentContrabandButton.Init();
            
            // Reset first so only Registration, Waiting and Unreachable restart the countdown.
            _timerFinishTime = DateTime.MinValue;
            var sector = _storage.GlobeSectors
                .FindValue(item => item.Type == GlobeSectors.TypeE.tournament);
            var state = _userInfo.Tournament.GetSectorState(sector, _userInfo);
            TournamentTypes tournament = TournamentTypes.GetCurrentTournamentType();
            // With no current tournament, the title and rewards keep their previous content unless
            // a later case fills them.
            if (tournament != null)
            {
                _title.text = tournament.Title;
                if (updateRewards)
                {
                    FillRewards(tournament, _rewards);
                }
            }
            switch (state)
            {
                // Unreachable and Waiting show the nearest upcoming tournament instead,
                // overwriting the title and rewards set above.
                case TournamentInfo.StateE.UnreachableByHelicopterDistance:
                    State = StateE.Unreachable;
                    _distanceLabel.text = Utils.F(_storage.GetPhrase("MissionInfoDistanceValue"), sector.Distance);
                    FillNextTournamentInfo();
                    break;
                case TournamentInfo.StateE.UserIsInvolvedNow:
                    State = StateE.Active;
                    FillPlayers();
                    // Remaining fights out of the maximum, built by
                    // TournamentRatingTable.GetRemainingFightsText.
                    _battleCount.UpdatePhrase(TournamentRatingTable.GetRemainingFightsText(tournament, _userInfo));
                    break;
                case TournamentInfo.StateE.WaitingForNextTournament:
                    State = StateE.Waiting;
                    FillNextTournamentInfo();
                    break;
                case TournamentInfo.StateE.WaitingForResults:
                    State = StateE.Calculating;
                    FillPlayers();
                    break;
                case TournamentInfo.StateE.AvailForRegistration:
                    State = StateE.Registration;
                    var activeSchedule = tournament.GetActiveSchedule();
                    // The countdown ends when registration closes, TimeToEndRegistration minutes
                    // before the schedule's end. Example: start 12:00, Duration 2 h and
                    // TimeToEndRegistration 30 run the timer to 13:30.
                    _timerFinishTime = activeSchedule.GetStartTime(false)
                        .Add(activeSchedule.Duration)
                        .AddMinutes(-tournament.TimeToEndRegistration);
                    break;
            }

            _description.text = _storage.GetPhrase("TournamentInfo_Description");
        }

        /// <summary>
        /// Sets title, rewards and the countdown to the start of the nearest upcoming tournament.
        /// </summary>
        private void FillNextTournamentInfo()
        {
            var nextTournament = TournamentTypes.GetNearestTournamentType();
            _timerFinishTime = nextTournament.ScheduleList.GetNearestNextStartTime();
            _title.text = nextTournament.Title;
            FillRewards(nextTournament, _rewards);
        }

        /// <summary>
        /// Shows the loader and empties the list until the table is confirmed current. It then
        /// shows ROWS_LIMIT rows with the user in the middle where possible.
        /// </summary>
        private void FillPlayers()
        {
            _loader.SetActive(true);
            _players.Clear();

            WhenActualTableRecieved().Then(() =>
                {
                    _loader.SetActive(false);
                    var currentIndex = 0;
                    
                    var tournamentPlayers = _userInfo.Tournament.Players.Values.ToList();                    
                    // pos is -1 if the user is not in the list, which starts the window at 0.
                    int pos = tournamentPlayers.IndexOf(data => data.Id == _userInfo.UserId.CurrentValue);
                    // Starts two rows above the user. Example with 20 players: pos 10 gives rows 8
                    // to 12.
                    int startIndex = Math.Max(0, Mathf.CeilToInt(pos - 2));
                    var maxStartIndex = tournamentPlayers.Count - ROWS_LIMIT;
                    // Near the end the window is pulled back so it stays full. pos 18 of 20 gives
                    // start 16; 16 + 5 > 20, so start becomes 15 and shows rows 15 to 19. With
                    // fewer than five players maxStartIndex is negative and start stays 0.
                    if (startIndex + ROWS_LIMIT > tournamentPlayers.Count)
                    {
                        startIndex = Math.Max(0, maxStartIndex);
                    }
                    
                    var deltas = TournamentPlacesDeltaHelper.GetPlacesDeltas(UserInfo.GetUserInfo().Tournament.Players);
                    
                    // Cleared again just before filling, so the list holds only these rows
                    // whatever was added after the earlier clear.
                    _players.Clear();

                    _players.FillWithItems(
                        tournamentPlayers.GetRange(startIndex, Mathf.Min(tournamentPlayers.Count, ROWS_LIMIT)),
                        (data, go) =>
                        {
                            // currentIndex counts rows within the visible slice, not table places,
                            // and only drives the alternating row style.
                            go.GetComponent<TournamentPlayerRow>().Init(data, currentIndex++, deltas);
                        });
                })
                .Catch(exception => { Utils.LogEr(exception.Message); });
        }

        /// <summary>
        /// Resolves at once if the local table is valid. Otherwise it asks the server for
        /// tournament users, resolves when LastTableUpdateTime changes from the value seen at call
        /// time, or rejects with the command's error text.
        /// </summary>
        public static Promise WhenActualTableRecieved()
        {
            var promise = new Promise();
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo.Tournament.IsValid())
            {
                promise.Resolve();
            }
            else
            {
                IDisposable sub = null;
                // Comparing against this snapshot means the value already present does not resolve
                // the promise; only a new update does.
                var time = userInfo.Tournament.LastTableUpdateTime.CurrentValue;
                sub = userInfo.Tournament.LastTableUpdateTime.Subscribe((value) =>
                {
                    if (time != value)
                    {
                        promise.Resolve();
                        // The subscription disposes itself after the first change so later table
                        // updates don't touch the settled promise.
                        Utils.DisposeAndSetNull(ref sub);
                    }
                });
                var getUsersCommand = new GetTournamentUsersCommand
                {
                    OnError = (error) => {
                        promise.Reject(new Exception(error));
                    }
                };
                
                // Sent after subscribing, so a table update caused by this request is observed.
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", getUsersCommand);
            }

            return promise;
        }

        /// <summary>
        /// Shows up to ROW_BONUSES_LIMIT bonuses of the first place in the user's group table.
        /// Example: five bonus elements show three, two show two.
        /// </summary>
        public static void FillRewards(TournamentTypes tournament, ContainerManager rewards)
        {
            var groupTable = tournament.GetGroupTable(UserInfo.GetUserInfo());
            var place = groupTable.Places.First();
            var bonuses = place.Bonus.Elements.GetRange(0, Mathf.Min(ROW_BONUSES_LIMIT, place.Bonus.Elements.Count));

            rewards.Clear();

            rewards.FillWithItems(
                bonuses,
                (element, go) =>
                {
                    go.GetComponent<MultiOfferScreenRewardItem>().Initialize(element, false);
                });
        }

        private void Update()
        {
            if (_timerFinishTime == DateTime.MinValue)
                return;
            // Once the deadline passes, the whole view is rebuilt, which sets the next deadline or
            // clears it.
            if (UserInfoComponents.TimeManager.Get().Now >= _timerFinishTime) {
                UpdateView();
            } else {
                 _timer.text = Utils.ToAdaptiveString(_timerFinishTime - UserInfoComponents.TimeManager.Get().Now);
            }
        }

        public void OnRegisterClick()
        {
            UIManager.OpenScreen(ScreenType.TournamentRatingTable, true);
        }

        public void OnTableClick()
        {
            UIManager.OpenScreen(ScreenType.TournamentRatingTable, true);
        }

        public void OnShopClick()
        {
            Debug.Log("<color=lime><b>TODO: OnShopClick</b></color>");
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // -1 means the pointer is over no link in the description text.
            var index = TMP_TextUtilities.FindIntersectingLink(_description, Input.mousePosition, UiCamera.GetUiCamera());
            if (index != -1)
            {
                Debug.Log("<color=lime><b>TODO: Open rewards popup</b></color>");
            }
        }
    }
}
