/*
 * Turns game events from the main command stream into MRGS metrics and into per-user fight
 * statistics. The constructor subscribes four handlers, and Dispose releases them all. Each metric
 * is sent with a count of 1 and the player's current level. Storage is fetched lazily and cached.
 */
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using System;
using System.Collections.Generic;
using MRGS;
using Yarx.Subjects;

namespace Tools
{
	public class Metric : IDisposable
	{
		public const int FIRST_SCREEN = 850;
		public const int TUTORIAL_START = 851;
		public const int TUTORIAL_FINISH = 852;
		public const int FIRST_PAYMENT_1D = 857;
		public const int FIRST_PAYMENT_7D = 858;

		private Yarx.CompositeDisposable _subscriptions;
		private ServerData.Storage _storage;

		/// <summary>
		/// Only levels 4, 5, 7 and 9 produce a level metric; any other level sends nothing.
		/// </summary>
		private readonly Dictionary<int, int> LevelToMetricMap = new Dictionary<int, int>
		{
			{4, 853},
			{5, 854},
			{7, 855},
			{9, 856}
		};

		public Metric()
		{
			_subscriptions = new Yarx.CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
				CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
				CommandsStreams.Main.Subscribe("NewLevelScreenShower.eventHandleNewLevelScreen", OnHandleNewLevelScreen),
				CommandsStreams.Main.Subscribe<string>("StoryController.EventStoryFinish", OnStoryFinish)
			};
		}

		private void OnStoryFinish(string identifier)
		{
			// Only the story with identifier "Aiming" sends the tutorial-start metric; every other
			// story is ignored.
			if (identifier == "Aiming")
			{
				MRGSMetrics.getInstance().AddMetric(TUTORIAL_START, 1, UserInfo.GetUserInfo().Level.CurrentValue);
			}
		}

        private void OnHandleNewLevelScreen()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            int level = userInfo.Level.CurrentValue;

            if (LevelToMetricMap.ContainsKey(level))
            {
                MRGSMetrics.getInstance().AddMetric(LevelToMetricMap[level], 1, level);
            }
        }

        private void OnStartGame(StartGameData data)
		{
			ServerData.Storage storage = GetStorage();
			ILocalGame localGame = GetLocalGame();

			if (storage == null || localGame == null)
				return;

			// The first-screen metric is sent only when the current local game is the storage's
			// configured first mission.
			if (localGame.GetId() != storage.Settings.FirstMission.Id)
				return;

			MRGSMetrics.getInstance().AddMetric(FIRST_SCREEN, 1, UserInfo.GetUserInfo().Level.CurrentValue);
		}

		private void OnGameOver(GameOverData data)
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			int level = userInfo.Level.CurrentValue;
			UserStatistic statistic = userInfo.Statistics;

			switch (data.Mode)
			{
				case GameMode.PVE:
					{
						ILocalGame localGame = GetStorage().GetLocalGame(data.LocalGameId);
						if (localGame == null)
						{
							return;
						}

						if (localGame.GetPveType() == LocalGameType.Terror)
						{
							// The counter is raised only while it is 0 or below. Starting from 0,
							// it becomes 1 after the first terror game and then stays there.
							UnityBehavior<int> terrorsPlayedStatistic = statistic["fight", "terrorsPlayed"];
							if (terrorsPlayedStatistic.CurrentValue <= 0)
							{
								terrorsPlayedStatistic.OnNext(terrorsPlayedStatistic.CurrentValue + 1);
							}
						}
						else
						{
							Mission tutorialMission = GetStorage().Settings.FbEventTutorialCompleteMission;
							// The tutorial-finish metric needs both a match with the configured
							// mission id and IsFirstBattle to hold for this user.
							if (data.LocalGameId == tutorialMission.Id && tutorialMission.IsFirstBattle(userInfo))
							{
								MRGSMetrics.getInstance().AddMetric(TUTORIAL_FINISH, 1, level);
							}
						}
					}
					break;
				case GameMode.COOP:
					{
						UnityBehavior<int> coopsPlayedStatistic = statistic["fight", "coopsPlayed"];
						if (coopsPlayedStatistic.CurrentValue <= 0)
						{
							coopsPlayedStatistic.OnNext(coopsPlayedStatistic.CurrentValue + 1);
						}
					}
					break;
				case GameMode.PVP:
					UnityBehavior<int> winStatistic = statistic["pvp", "win"];
					UnityBehavior<int> loseStatistic = statistic["pvp", "lose"];

					// Every status other than Victory is counted as a loss.
					if (data.CurrentStatus == GameOverData.Status.Victory)
					{
						winStatistic.OnNext(winStatistic.CurrentValue + 1);
					}
					else
					{
						loseStatistic.OnNext(loseStatistic.CurrentValue + 1);
					}
					break;
			}
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private ServerData.Storage GetStorage()
		{
			// The storage is looked up once and reused; a null result is looked up again on the
			// next call.
			return _storage ?? (_storage = ServerData.Storage.GetStorage());
		}

		private ILocalGame GetLocalGame()
		{
			ILocalGame localGame = null;

			// The local game is returned only if the stream's handler calls the callback
			// synchronously inside OnNext; otherwise this returns null.
			CommandsStreams.Main.OnNext("Server.getLocalMission", (Action<ILocalGame>)(localMission =>
			{
				localGame = localMission;
			}));

			return localGame;
		}
	}
}
