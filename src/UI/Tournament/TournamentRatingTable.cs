/*
 * Shows the full tournament rating table screen. Each frame, Update calls UpdateVisual, which
 * recomputes the state from the user's tournament data, picks the tournament to show and refreshes
 * the countdown. Title, battle count, rewards, animator state and player list are rebuilt only
 * when the state differs from the previous call. The server event "TournamentInfo.EventUpdated"
 * and a successful registration run the same check. Table waiting and reward filling reuse the
 * static helpers of TournamentGlobeView.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerData;
using JetBrains.Annotations;
using UI.Screens;
using UI.Screens.AnotherPlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Tournament
{
    [UiScreen(Type = ScreenType.TournamentRatingTable)]
    public class TournamentRatingTable : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// UpdateAnimState casts these to the animator's "State" integer, Waiting 0 to
        /// LastResultsShowing 4. The first four match TournamentGlobeView.StateE in order; the
        /// fifth differs.
        /// </summary>
        public enum TournamentState
        {
            Waiting,
            Registration,
            Active,
            Calculating,
            LastResultsShowing
        }

        [SerializeField] private ContainerManager _players;
        [SerializeField] private ContainerManager _rewards;
        [SerializeField] private Text _title;
        [SerializeField] private Text _timer;
        [SerializeField] private Text _battlesCount;
        [SerializeField] private GameObject _loader;

        private static readonly int State = Animator.StringToHash("State");

        private Animator _animator;

        private UserInfo _userInfo;

        private Animator Animator
        {
            get { return _animator ? _animator : _animator = GetComponent<Animator>(); }
        }

        private UserInfo UserInfo
        {
            get { return _userInfo ?? (_userInfo = ServerSide.UserInfo.GetUserInfo()); }
        }

        private DateTime _timerFinishTime = DateTime.MinValue;
        /// <summary>
        /// Null until the first UpdateVisual, so that call always counts as a state change.
        /// </summary>
        private TournamentState? _tournamentState;
        private TournamentTypes _tournament;

        public void InitWithContext(object context)
        {
            // Clearing the state forces a full rebuild on the next UpdateVisual even if the state
            // is unchanged.
            _tournamentState = null;
            UpdateVisual();
        }

        private void OnEnable()
        {
            CommandsStreams.Main.Subscribe("TournamentInfo.EventUpdated", UpdateVisual)
                .WhileEnabled(this);
        }

        private void Update()
        {
            // Runs every frame; the heavier refills happen only on a state change.
            UpdateVisual();
        }

        private void UpdateVisual()
        {
            // Order matters: the tournament is chosen from the new state and the deadline from
            // that tournament, all before the change check.
            var oldState = _tournamentState;
            _tournamentState = GetTournamentState();
            UpdateTournamentInfo();
            SetTimerValue();
            UpdateTimer();
            if (oldState != _tournamentState)
            {
                Utils.CLog(_tournamentState);
                UpdateAnimState();
                SetMainInfo();
                FillRewards();
                FillPlayers();
            }
        }

        /// <summary>
        /// Checked in order. Involvement gives Active; a finished tournament gives Calculating
        /// until LetterSended is set. After that it gives Registration if a current tournament
        /// exists and registration is still open, else LastResultsShowing if the last tournament is
        /// available. Everything else is Waiting.
        /// </summary>
        private static TournamentState GetTournamentState()
        {
            var tournament = ServerSide.UserInfo.GetUserInfo().Tournament;
            if (tournament.IsUserInvolved())
            {
                return TournamentState.Active;
            }
            if (tournament.IsTournamentFinished())
            {
                if (!tournament.LetterSended.CurrentValue)
                {
                    return TournamentState.Calculating;
                }
                var ceremonyAvailable = TournamentTypes.GetCurrentTournamentType();
                var registrationTime = UserInfoComponents.TimeManager.Get().Now < tournament.GetRegistrationFinish();
                Utils.CLog(UserInfoComponents.TimeManager.Get().Now.AddParam(tournament.GetRegistrationFinish()), registrationTime);
                if (ceremonyAvailable != null)
                {
                    Utils.CLogBlue(ceremonyAvailable.GetActiveSchedule().GetStartTime(false));
                }
                if (ceremonyAvailable != null && registrationTime)
                {
                    return TournamentState.Registration;
                }
                if (tournament.IsLastTournamentAvailable())
                {
                    return TournamentState.LastResultsShowing;
                }
            }
            return TournamentState.Waiting;
        }

        private void UpdateTournamentInfo()
        {
            switch (_tournamentState)
            {
                case TournamentState.Waiting:
                    _tournament = TournamentTypes.GetNearestTournamentType();
                    break;

                case TournamentState.LastResultsShowing:
                    // Takes the tournament whose id is stored in the user's tournament data.
                    _tournament = Storage.GetStorage().TournamentTypes[UserInfo.Tournament.Id.CurrentValue];
                    break;

                // Registration, Active and Calculating use the current tournament, falling back to
                // the one stored for the user.
                default:
                    _tournament = TournamentTypes.GetCurrentTournamentType()
                        ?? Storage.GetStorage().TournamentTypes[UserInfo.Tournament.Id.CurrentValue];
                    break;
            }
        }

        /// <summary>
        /// Calculating and LastResultsShowing set no deadline, so the timer keeps its last value.
        /// </summary>
        private void SetTimerValue()
        {
            if (_tournamentState != null)
                switch (_tournamentState.Value)
                {
                    case TournamentState.Waiting:
                        var nextTournament = TournamentTypes.GetNearestTournamentType();
                        _timerFinishTime = nextTournament.ScheduleList.GetNearestNextStartTime();
                        break;
                    case TournamentState.Registration:
                        _timerFinishTime = _tournament.GetRegistrationFinish();
                        break;
                    case TournamentState.Active:
                        _timerFinishTime = UserInfo.Tournament.TimeEnd.CurrentValue;
                        break;
                }
        }

        private void SetMainInfo()
        {
            _title.text = _tournament.Title;
            _battlesCount.text = GetBattlesCount();
        }

        /// <summary>
        /// Only Waiting and Registration show rewards, both taken from the nearest tournament
        /// rather than _tournament.
        /// </summary>
        private void FillRewards()
        {
            if (_tournamentState != null)
                switch (_tournamentState.Value)
                {
                    case TournamentState.Waiting:
                    case TournamentState.Registration:
                        TournamentGlobeView.FillRewards(TournamentTypes.GetNearestTournamentType(), _rewards);
                        break;
                }
        }

        private void UpdateTimer()
        {
            if (_timerFinishTime != DateTime.MinValue) {
                var delta = _timerFinishTime - UserInfoComponents.TimeManager.Get().Now;
                // A passed deadline shows zero instead of a negative span.
                if (delta < TimeSpan.Zero)
                    delta = TimeSpan.Zero;
                _timer.text = Utils.ToAdaptiveString(delta);
            }
        }

        private string GetBattlesCount()
        {
            if (_tournamentState == null)
            {
                return string.Empty;
            }
            switch (_tournamentState.Value)
            {
                case TournamentState.Active:
                case TournamentState.Calculating:
                case TournamentState.LastResultsShowing:
                    return GetRemainingFightsText(_tournament, this.UserInfo);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns remaining fights over the maximum: MaxFights 10 with 3 played gives "7/10". With
        /// no data for the current player, fights count as 0, giving "10/10".
        /// </summary>
        public static string GetRemainingFightsText(TournamentTypes tournament, UserInfo userInfo)
        {
            var data = userInfo.Tournament.GetCurrentPlayerData();
            var fights = data != null ? data.FightsCount : 0;
            var remaindFightsCount = tournament.MaxFights - fights;
            return Utils.F("{0}/{1}", remaindFightsCount, tournament.MaxFights);
        }

        private void UpdateAnimState()
        {
            // Only called after the state was set in UpdateVisual, so the nullable always has a
            // value here.
            Animator.SetInteger(State, (int)_tournamentState);
        }

        private void FillPlayers()
        {
            if (_tournamentState == TournamentState.Waiting || _tournamentState == TournamentState.Registration)
                return;
            _loader.SetActive(true);
            _players.Clear();
            // Unlike the globe view, every player in the table is shown.
            TournamentGlobeView.WhenActualTableRecieved().Then(() =>
                {
                    _loader.SetActive(false);
                    var currentDictionary = UserInfo.Tournament.Players;
                    var deltas = TournamentPlacesDeltaHelper.GetPlacesDeltas(currentDictionary);
                    _players.Clear();

                    _players.FillWithItems(
                        currentDictionary,
                        (data, go) =>
                        {
                            var row = go.GetComponent<TournamentRatingTableRow>();
                            // Row init is deferred to the end of the frame and reads
                            // _tournamentState then, not when the row was created.
                            Utils.StartWaitForEndOfFrameCoroutine(this, () =>
                            {
                                row.Init(data.Value, _tournament, deltas, _tournamentState.Value);
                            });
                        });
                    // Deltas have already been taken from this dictionary before it is passed to
                    // SaveIfNeeded.
                    TournamentPlacesDeltaHelper.SaveIfNeeded(currentDictionary);
                })
                .Catch(exception => { Utils.LogEr(exception.Message); });
        }

        [UsedImplicitly]
        public void OnRegisterClick()
        {
            var command = new TournamentRegisterCommand
            {
                OnSuccess = (data) =>
                {
                    // Rechecks the state at once instead of waiting for the next frame.
                    UpdateVisual();
                },
                OnError = (errorMessage) =>
                {
                }
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
    }
}
