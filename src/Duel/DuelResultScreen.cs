/*
 * Builds the duel result screen from a context object. It takes the match setup, finish info and
 * game-over data from the context, and fetches the duel task and score through named requests on
 * the command stream. It then fills both player cards, sets the animator's Result state and sends
 * the pedestal its players and label objects. The context is kept so the screen rebuilds itself
 * when the object is enabled again. The Next button exits after a win and shows the defeat splash
 * otherwise.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay.GameOver;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide.Responces;
using UI.Screens;
using UI.Screens.Common;
using UI.Screens.MissionRewardsPvP;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace Duel
{
    [PrefabName("FinishDuelScreen")]
    [UiScreen(Type = ScreenType.DuelResult)]
    public class DuelResultScreen : MonoBehaviour, IInitWithContext
    {
#pragma warning disable 649
        [SerializeField] private RawImage _background;

        [SerializeField] private DuelPlayerItemView _owner;
        [SerializeField] private DuelPlayerItemView _enemy;

        [SerializeField] private DuelPlayerLabel[] _playersLabels;
#pragma warning restore 649

        private GameOverData _gameOverData;
        private AcceptData.Player _enemyInfo;
        private object _context;
        private readonly PvpDefeatSplashShower _defeatSplashShower = new PvpDefeatSplashShower();

        private void OnEnable()
        {
            // _context stays null until the first InitWithContext, so the first enable does
            // nothing and later enables repeat the whole setup.
            if (_context != null)
            {
                InitWithContext(_context);
            }
        }

        public void InitWithContext(object context)
        {
            _context = context;
            var animator = GetComponent<Animator>();
            var acceptData = context.GetFromContext<AcceptData>();
            var fightFinishInfo = context.GetFromContext<FightFinishInfo>();
            _gameOverData = context.GetFromContext<GameOverData>();

            var duelTask = Utils.GetFromStream<ClientDuelTask>("DuelTaskView.GetDuelTask", null);
            // This request name matches the handler DuelScoreView registers, which returns its
            // shared DuelScore object.
            var duelScore = Utils.GetFromStream<DuelScore>("DuelScoreView.GetDuelScore", null);

            InitializePlayersView(acceptData, duelScore, animator, duelTask);
            SetScreenResult(animator, _gameOverData, duelScore);
            InitializePedestal(acceptData, _gameOverData, fightFinishInfo);
        }


        private void InitializePlayersView(AcceptData acceptData, DuelScore duelScore, Animator animator, ClientDuelTask duelTask)
        {
            var storage = Storage.GetStorage();
            // The owner is the player whose Id equals PlayerId; the enemy is the first player in a
            // different group.
            var ownerInfo = acceptData.Players.Find(somePlayer => somePlayer.Id == acceptData.PlayerId);
            _enemyInfo = acceptData.Players.Find(somePlayer => ownerInfo.Group != somePlayer.Group);

            // BetId is treated as one-based, so a BetId of 1 selects Bets[0].
            var betIndex = ServerSide.UserInfo.GetUserInfo().PvpInformation.BetId.CurrentValue - 1;
            var duelBet = storage.DuelSchedule.Bets[betIndex];

            var ownerIsWin = _gameOverData.CurrentStatus == GameOverData.Status.Victory;
            var fragsLimit = storage.DuelSchedule.FragsLimit;
            // Either side reaching the frags limit counts as a kill finish, and then both cards
            // show full health (1) instead of a health percent.
            var isKilled = duelScore.Enemy >= fragsLimit || duelScore.Player >= fragsLimit;

            // Despite their names, blueHealth and redHealth hold the owner's and the enemy's
            // health, swapped when the owner is on red.
            var blueHealth = ownerInfo.Group == Groups.Blue ? _gameOverData.BlueHealthPercent : _gameOverData.RedHealthPercent;
            var redHealth = ownerInfo.Group == Groups.Blue ? _gameOverData.RedHealthPercent : _gameOverData.BlueHealthPercent;
            var draw = Math.Abs(blueHealth - redHealth) < 0.001;

            // For example, if the owner lost with equal health and no kill finish, neither card is
            // marked as winning.
            var enemyIsWin = !ownerIsWin && (!draw || isKilled);

            _owner.Initialize(ownerInfo, duelBet, ownerIsWin, duelScore.Player, isKilled ? 1 : (float)blueHealth);
            // Only the owner's card gets bonus rows and sets the shared animator's Bonuses value.
            _owner.InitializeBonuses(animator, duelBet, duelScore.Player, duelTask);
            _enemy.Initialize(_enemyInfo, duelBet, enemyIsWin, duelScore.Enemy, isKilled ? 1 : (float)redHealth);
        }

        private void SetScreenResult(Animator animator, GameOverData gameOverData, DuelScore score)
        {
            var storage = Storage.GetStorage();
            int resultIndex;

            var draw = Math.Abs(_gameOverData.BlueHealthPercent - _gameOverData.RedHealthPercent) < 0.001;

            // Result states are 1 or 0 for a victory or defeat at the exact frags limit, and 4
            // when health and frags are both equal. Any other victory gives 3 and any other defeat
            // 2. For example, with no kill limit reached and equal health, a 2:2 score gives 4,
            // while 3:2 gives 3 or 2.
            if (storage.DuelSchedule.FragsLimit == score.Enemy || storage.DuelSchedule.FragsLimit == score.Player)
            {
                resultIndex = gameOverData.CurrentStatus == GameOverData.Status.Victory ? 1 : 0;
            }
            else if (draw && score.Enemy == score.Player)
            {
                resultIndex = 4;
            }
            else
            {
                resultIndex = gameOverData.CurrentStatus == GameOverData.Status.Victory ? 3 : 2;
            }

            animator.SetInteger("Result", resultIndex);
        }

        private void InitializeLabels(List<AcceptData.Player> sortedPlayers)
        {
            // The loop runs over the label array, so sortedPlayers needs at least as many entries
            // as there are labels; label i shows the i-th player by score.
            for (int i = 0; i < _playersLabels.Length; i++)
            {
                var playerLabel = _playersLabels[i];
                playerLabel.Initialize(sortedPlayers[i]);
            }
        }

        private void InitializePedestal(AcceptData acceptData, GameOverData gameOverData, FightFinishInfo fightFinishInfo)
        {
            var context = new DuelPedestalContext(_background, acceptData, gameOverData, fightFinishInfo);
            CommandsStreams.Main.OnNext("PvpWinnersPedestal.setPlayer", context);

            // The labels are filled after the setPlayer message and only then sent for
            // positioning.
            InitializeLabels(context.PlayersSortedByScore);
            CommandsStreams.Main.OnNext("PvpWinnersPedestal.setLabelsPositions", _playersLabels);
        }

        [UsedImplicitly]
        public void OnNextClick()
        {
            // With no game-over data, Next acts as it does after a victory and exits.
            if (_gameOverData == null || _gameOverData.CurrentStatus == GameOverData.Status.Victory)
            {
                CommandsStreams.Main.OnNext("Connector.exit");
            }
            else
            {
                var localGame = Storage.GetStorage().GetLocalGame(_gameOverData.LocalGameId);
                _defeatSplashShower.ShowSplashScreen(localGame, _gameOverData, _enemyInfo);
            }
        }
    }
}
