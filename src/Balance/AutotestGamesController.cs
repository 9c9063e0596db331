/*
 * Runs a batch of autotest games from one settings entry and collects their results. Update is
 * called repeatedly. On each call it starts at most one new game while under both the active-game
 * limit and the total count, hands closed games to the statistics collector, stops games past the
 * maximum duration, and then steps every remaining game. New games arrive through the creator's
 * callback, which appends each game and its updater together so ActiveGames and _gameUpdaters stay
 * index-aligned. Once every game has started and none remain active, results are logged and
 * IsActive turns false.
 */
using System.Collections.Generic;
using Balance.Settings;
using Network;
using Network.Client;
using Newtonsoft.Json;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace Balance
{
    public class AutotestGamesController
    {
        public bool IsActive { get; private set; }
        public List<Game> ActiveGames { get; set; }
        public int TotalCountGames { get; private set; }
        /// <summary>
        /// Counts start requests made to the creator; it is incremented before the creator is
        /// asked.
        /// </summary>
        public int StartedGamesCount { get; private set; }
        private readonly float _maxDuration;
        private readonly int _maxActiveGamesCount;
        private AutotestGameCreator _gameCreator;
        private AutotestStatisticCollector _stasticsCollector;
        private AutotestGameSettings _gameSettings;
        private List<AutotestGameUpdater> _gameUpdaters = new List<AutotestGameUpdater>();

        public AutotestGamesController(AutotestGameSettings settings, int totalCountGames, float maxDuration, int maxActiveGames)
        {
            _gameSettings = settings;
            ActiveGames = new List<Game>();
            _maxDuration = maxDuration;
            _maxActiveGamesCount = maxActiveGames;
            IsActive = true;
            TotalCountGames = totalCountGames;
            _gameCreator = new AutotestGameCreator(settings, OnCreateNewGame);
            _stasticsCollector = new AutotestStatisticCollector(_gameCreator.LocalGame, settings.SelectedGame.FightIndex, settings.IsPlayerUndead, settings.IsCoopMode);
        }

        private void StartGame()
        {
            StartedGamesCount++;
            _gameCreator.StartGame();
            Debug.LogFormat("<color=green>Start Game - <b>{0}</b></color>", StartedGamesCount);
        }

        /// <summary>
        /// Callback from the creator; each game gets an updater that does 2 logic steps per
        /// controller Update.
        /// </summary>
        private void OnCreateNewGame(Game game)
        {
            ActiveGames.Add(game);
            _gameUpdaters.Add(new AutotestGameUpdater(game, 2));
        }

        /// <summary>
        /// The IsActive guard means results are logged and games stopped only once, whether Stop or
        /// Update finishes the batch first.
        /// </summary>
        public void Stop()
        {
            if (IsActive)
            {
                IsActive = false;
                SaveResultsAndStopAllActiveGames();
            }
        }

        /// <summary>
        /// Logs what the collector gathered for this batch and stops the games still running.
        /// </summary>
        private void SaveResultsAndStopAllActiveGames()
        {
            // The averages come from GetAverageTime, and the whole statistics object follows as
            // JSON after a line break.
            var statistics = _stasticsCollector.GameStatistics;
            Debug.LogFormat("<color=green>Games statistics: wins {0}, loses {1}, timeouted {2}, average win time {3}, average lose time {4}</color>\n{5}",
                statistics.Wins, statistics.Loses, statistics.Timeouted, statistics.GetAverageTime(true), statistics.GetAverageTime(false),
                JsonConvert.SerializeObject(statistics));
            StopActiveGames();
        }

        /// <summary>
        /// Games that already closed get no stop command. Every game is dropped from the list
        /// without being parsed.
        /// </summary>
        private void StopActiveGames()
        {
            for (var i = 0; i < ActiveGames.Count; i++)
            {
                var game = ActiveGames[i];
                if (!game.IsClose)
                {
                    CommandsStreams.Main.OnNext("Server.stopGame", game);
                }
            }
            ActiveGames.Clear();
        }
        
        public void Update()
        {
            // The batch ends only after every requested game has started and every active one has
            // been removed.
            if (IsActive && StartedGamesCount >= TotalCountGames && ActiveGames.Count == 0)
            {
                IsActive = false;
                SaveResultsAndStopAllActiveGames();
                return;
            }

            // Стартуем игру
            if (_maxActiveGamesCount > ActiveGames.Count && TotalCountGames > StartedGamesCount)
            {
                StartGame();
            }

            // Проверяем нужно ли обновить активные
            for (var i = 0; i < ActiveGames.Count; i++)
            {
                var game = ActiveGames[i];
                if (game.IsClose)
                {
                    // Запись результатов в лог. Выходим из игры
                    Debug.LogFormat("<color=yellow>Game ended - <b>{0}</b></color>", StartedGamesCount - (ActiveGames.Count - 1));
                    _stasticsCollector.Parse(game);
                    // Removing from both lists at the same index keeps them aligned, and i--
                    // revisits the slot the next game shifted into.
                    ActiveGames.RemoveAt(i);
                    _gameUpdaters.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Timed-out games count only toward Timeouted and are stopped without being
                    // parsed.
                    if (game.Duration > _maxDuration)
                    {
                        Debug.LogFormat("<color=red>Game timeouted - <b>{0}</b></color>", StartedGamesCount - (ActiveGames.Count - 1));
                        _stasticsCollector.FailByDuration(game);
                        CommandsStreams.Main.OnNext("Server.stopGame", game);
                        ActiveGames.RemoveAt(i);
                        _gameUpdaters.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Stepping happens after the removals, so only games still active advance on this
            // call.
            foreach (var gameUpdater in _gameUpdaters)
            {
                gameUpdater.UnityUpdate();
            }
        }
    }
}
