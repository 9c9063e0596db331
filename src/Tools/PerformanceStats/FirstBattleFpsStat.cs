/*
 * Measures average FPS once per device in the first mission, from the start of its intro until
 * game over or until the configured measuring time ends. The component turns itself off when the
 * stat is already stored, or when a local game other than the first mission opens. At game over of
 * the first mission it sends the quality level, the stored benchmark FPS and the measured value.
 */
using Assets.Scripts.Common;
using Network;
using Newtonsoft.Json;
using ServerData;
using ServerSide.Commands;
using System.Collections.Generic;
using Yarx;
using UnityEngine;

namespace Tools.PerformanceStats
{
	public class FirstBattleFpsStat : FpsCounter
	{
		private const string QUALITY_ID = "quality";
		private const string BENCHMARK_FPS_ID = "benchmark_fps";
		private const string BATTLE_FPS_ID = "point_1_fps";

		private CompositeDisposable _subscriptions;

		private int _averageFps;

		private void OnEnable()
		{
			if(!PerformanceStatsManager.NeedSendStat(BATTLE_FPS_ID))
			{
				enabled = false;
				return;
			}

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ILocalGame, GameMode>("Connector.localGameOpen", OnLocalGameOpen),
				CommandsStreams.Main.Subscribe("CutScenePlayer.eventStartIntro", OnStartIntro),
				CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventStartIntro", OnStartIntro),
				CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnLocalGameOpen(ILocalGame localGame, GameMode gameMode)
		{
			if(localGame == null || localGame.GetId() != ServerData.Storage.GetStorage().Settings.FirstMission.Id)
				enabled = false;
		}

		private void OnStartIntro()
		{
			StartFpsCount(averageFps =>
			{
				_averageFps = averageFps;
			});
		}

		private void OnGameOver(GameOverData gameOverData)
		{
			StopFpsCount();

			if(gameOverData.LocalGameId != ServerData.Storage.GetStorage().Settings.FirstMission.Id)
				return;

			// A zero average is not stored, so NeedSendStat stays true and the next first-mission
			// run measures again; the data below is still sent.
			if(_averageFps > 0)
				PerformanceStatsManager.SaveStat(BATTLE_FPS_ID, _averageFps);

			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{ QUALITY_ID, QualitySettings.GetQualityLevel() },
				{ BENCHMARK_FPS_ID, PlayerPrefs.GetInt("BENCHMARKED_FPS", 0) },
				{ BATTLE_FPS_ID, _averageFps },
			};

			PerformanceStatsManager.SendStats(data);
		}
	}
}
