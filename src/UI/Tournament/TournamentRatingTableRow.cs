/*
 * Fills one row of the tournament rating table and handles its buttons. Init writes the player's
 * avatar, name, flag, premium mark, scores and place change into the UI. It also drives the row's
 * Animator through hashed parameters for own row, top-three place, place-change direction, action
 * status and, in result states, a frame. The battle button sends a finish-fight command naming
 * this row's player as the opponent.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using Network.Client;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.CoopVictory;
using UI.Screens.FightLoadingPvp;
using UI.Screens.LeagueScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tournament
{
    public class TournamentRatingTableRow : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes are computed once; the names must match parameters in the
        /// row's animator controller.
        /// </summary>
        private static readonly int FrameAnim = Animator.StringToHash("Frame");
        private static readonly int StatusAnim = Animator.StringToHash("Status");
        private static readonly int IsPlayerAnim = Animator.StringToHash("isPlayer");
        private static readonly int DifAnim = Animator.StringToHash("Dif");
        private static readonly int PlaceAnim = Animator.StringToHash("Place");

        [SerializeField]
        private Text _placeDelta;

        [SerializeField]
        private List<Image> _placeDigits;

        [SerializeField]
        private AvatarIcon _avatarIcon;

        [SerializeField]
        private Image _flag;

        [SerializeField]
        private GameObject _premium;

        [SerializeField]
        private Text _name;

        [SerializeField]
        private Text _rating;

        [SerializeField]
        private Text _ratingOnPlayerWin;

        [SerializeField]
        private LeagueIcons _leagueDigitSettings;

        private int _playerId;
        private Animator _animator;
        private UserInfo _userInfo;
        private TournamentTypes _tournament;

        public Animator Animator
        {
            get
            {
                if (_animator == null)
                    _animator = GetComponent<Animator>();
                return _animator;
            }
        }

        public void Init(TournamentPlayerData player, TournamentTypes tournament, Dictionary<int, int> deltas,
            TournamentRatingTable.TournamentState tournamentState)
        {
            // User info is fetched only on the first Init and is reused when the row is
            // initialised again.
            _userInfo = _userInfo ?? UserInfo.GetUserInfo();
            _tournament = tournament;

            int place = player.VisualPlace;
            // Places 1 to 3 keep their number for the top-place animations, and any other place
            // becomes 0. For example, place 7 gives 0 and is drawn with digit images further down.
            int topPlace = 1 <= place && place <= 3 ? place : 0;
            _playerId = player.Id;
            bool isPlayer = _userInfo.UserId.CurrentValue == player.Id;

            Animator.SetBool(IsPlayerAnim, isPlayer);
            Animator.SetInteger(PlaceAnim, topPlace);
            // Enum values are cast to int for the Animator, so renumbering DeltaStatus or Status
            // changes which animator state is chosen.
            Animator.SetInteger(DifAnim, (int)GetDeltaStatus(player.PlaceDelta(deltas, false)));
            Animator.SetInteger(StatusAnim, (int)GetStatus(player, isPlayer));

            // Frame is set only while results are being calculated or shown; in other states the
            // parameter keeps whatever value it already had.
            if (Utils.IsOneOf(tournamentState, new[]
                {
                    TournamentRatingTable.TournamentState.Calculating,
                    TournamentRatingTable.TournamentState.LastResultsShowing
                }))
            {
                Animator.SetInteger(FrameAnim, topPlace);
            }

            _avatarIcon.SetAvatar(player.Avatar);
            _name.text = player.Username;
            _flag.sprite = FlagUtils.GetFlagSprite(player.FlagID, Groups.Blue);
            _premium.SetActive(player.HasPremium);
            _rating.text = player.Score.ToString();
            _ratingOnPlayerWin.text = player.ScoreOnAttack.ToString();

            // The place change is computed twice with different flags: once above for the
            // direction state, and here for the text.
            int placeDelta = player.PlaceDelta(deltas, true);
            _placeDelta.text = GetPlaceDelta(placeDelta);

            if (topPlace == 0)
                _leagueDigitSettings.SetPlaceDigits(place, _placeDigits);
        }

        private static string GetPlaceDelta(int delta)
        {
            // Positive deltas print as they are; others print as an en dash followed by the
            // absolute value. For example, 4 gives "4" and -2 gives "–2".
            return delta > 0 ? delta.ToString() : Utils.F("–{0}", Mathf.Abs(delta));
        }

        private static DeltaStatus GetDeltaStatus(int delta)
        {
            // int.MinValue marks a player with no previous place.
            if (delta == int.MinValue)
                return DeltaStatus.NewPlayer;

            if (delta > 0)
                return DeltaStatus.GoUp;

            if (delta < 0)
                return DeltaStatus.GoDown;

            return DeltaStatus.NotChanged;
        }

        /// <summary>
        /// Checks run in order. The local user's row offers rewards. An already attacked player
        /// shows Won when ScoreOnAttack is above 0, otherwise Lost. Anyone else is battleable only
        /// while fights remain: MaxFights 5 with FightsCount 3 leaves 2, which gives ShowBattle.
        /// </summary>
        private Status GetStatus(TournamentPlayerData player, bool isPlayer)
        {
            if (isPlayer)
                return Status.ShowRewards;

            if (player.Attacked)
                return player.ScoreOnAttack > 0 ? Status.Won : Status.Lost;

            var currentPlayerData = _userInfo.Tournament.GetCurrentPlayerData();
            if (currentPlayerData == null)
                return Status.Disabled;

            int fightsLeft = _tournament.MaxFights - currentPlayerData.FightsCount;
            if (fightsLeft > 0)
                return Status.ShowBattle;

            return Status.Disabled;
        }

        [UsedImplicitly]
        public void OnBattleClick()
        {
            // Reports a fight against this row's player with empty statistics and the default
            // GameMode; both callbacks ignore the outcome.
            var fight = new TournamentFight { OpponentId = _playerId };
            var fightInformation = new FinishFightInformation { PlayerStatistics = new PlayerStatistics() };

            var command = new FinishFightCommand(fight, fightInformation, default(GameMode))
            {
                OnSuccess = _ => { },
                OnError = errorMessage => { }
            };

            // The command is published on the main command stream under this key rather than sent
            // directly.
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        [UsedImplicitly]
        public void OnGoToRewardsClick()
        {
            Utils.CLog("Go to rewards", null, true);
        }

        private enum DeltaStatus
        {
            NotChanged = 0,
            GoUp = 1,
            GoDown = 2,
            NewPlayer = 3,
        }

        private enum Status
        {
            Disabled = 0,
            ShowRewards = 1,
            ShowBattle = 2,
            Won = 3,
            Lost = 4,
        }
    }
}
