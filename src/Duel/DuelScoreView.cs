/*
 * Tracks the live duel frag score and answers requests for it. The game-start command records the
 * local player's group. Each score update maps blue and red frags to player and enemy, stores them
 * and refreshes both texts. Requests receive the same DuelScore object, so a requester that keeps
 * it also sees later updates.
 */
using Network;
using Network.Client.Scores;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace Duel
{
    /// <summary>
    /// Mutable score pair handed out by reference.
    /// </summary>
    public class DuelScore
    {
        public uint Player;
        public uint Enemy;
    }

    public class DuelScoreView : MonoBehaviour
    {
        public const string EVENT_GET_DUEL_SCORE = "DuelScoreView.GetDuelScore";
#pragma warning disable 649
        [SerializeField] private Text _playerScore;
        [SerializeField] private Text _enemyScore;
#pragma warning restore 649

        /// <summary>
        /// _playerGroup keeps the enum default until OnGameStart runs, so any score update that
        /// arrives earlier is mapped using that default.
        /// </summary>
        private Groups _playerGroup;
        private readonly DuelScore _duelScore = new DuelScore();

        public void Awake()
        {
            _playerScore.text = _enemyScore.text = "0";

            CommandsStreams.Main.Subscribe<System.Action<DuelScore>>(EVENT_GET_DUEL_SCORE, OnRequestDuelScore)
                .WhileAlive(this);
            CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnGameStart)
                .WhileAlive(this);
            CommandsStreams.Main.Subscribe<PvpScoreUpdateData>("Connector.pvpScore", OnScoreUpdated)
                .WhileAlive(this);
        }

        private void OnRequestDuelScore(System.Action<DuelScore> returnScore)
        {
            returnScore.SafeInvoke(_duelScore);
        }

        private void OnGameStart(StartGameData startGameData)
        {
            _playerGroup = (Groups)Unit.GetPlayerUnit().GroupId;
        }

        private void OnScoreUpdated(PvpScoreUpdateData score)
        {
            // For example, a player on red with blue 3 and red 5 frags shows 5 for the player and
            // 3 for the enemy.
            var playerScore = _playerGroup == Groups.Blue ? score.BlueFrags : score.RedFrags;
            var enemyScore = _playerGroup == Groups.Blue ? score.RedFrags : score.BlueFrags;

            _duelScore.Player = playerScore;
            _duelScore.Enemy = enemyScore;

            _enemyScore.text = enemyScore.ToString();
            _playerScore.text = playerScore.ToString();
        }
    }
}
