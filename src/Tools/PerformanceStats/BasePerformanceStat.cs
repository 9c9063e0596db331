/*
 * Records two one-time device stats through PerformanceStatsManager. The first is the time taken
 * to load a base scene other than Center, and the second is the average FPS measured after a
 * configured dialog is completed. Each stat is measured only while its PlayerPrefs entry is
 * absent, so once saved and sent it is not collected again.
 */
using Assets.Scripts.Common;
using static UI.BottomConroller;
using UI.Screens.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using ServerSide.Time;
using ServerData;

namespace Tools.PerformanceStats
{
	public class BasePerformanceStat : FpsCounter
	{
		private const string FPS_STAT_ID = "point_2_fps";
		private const string LOADING_TIME_STAT_ID = "point_3_sec";

		private CompositeDisposable _subscriptions;

		private float _baseSceneLoadStartTime;

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<BaseSceneType>("BottomConroller.BaseSceneBeforeChange", OnBaseSceneBeforeChange),
				CommandsStreams.Main.Subscribe<BaseSceneType, BaseSceneType>("BottomConroller.BaseSceneLoaded", OnBaseSceneChanged),
				CommandsStreams.Main.Subscribe<int>("CompletedDialogs.eventCompleted", OnDialogCompleted),
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnBaseSceneBeforeChange(BaseSceneType sceneType)
		{
			if(sceneType != BaseSceneType.Center)
			{
				// A measurement still running is ended here, and the average over the shorter
				// window goes to the same save-and-send callback.
				if(IsMeasuringFps)
					StopFpsCount();

				_baseSceneLoadStartTime = GameTime.Time;
			}
		}

		private void OnBaseSceneChanged(BaseSceneType prevSceneType, BaseSceneType sceneType)
		{
			// The elapsed value is game time since OnBaseSceneBeforeChange stored the start.
			if(sceneType != BaseSceneType.Center && PerformanceStatsManager.NeedSendStat(LOADING_TIME_STAT_ID))
				PerformanceStatsManager.SaveStat(LOADING_TIME_STAT_ID, GameTime.Time - _baseSceneLoadStartTime, true);
		}

		private void OnDialogCompleted(int dialogId)
		{
			if(PerformanceStatsManager.NeedSendStat(FPS_STAT_ID) &&  
				Storage.GetStorage().Settings.FpsCountDialog.Id == dialogId)
			{
				StartFpsCount(averageFps =>
				{
					PerformanceStatsManager.SaveStat(FPS_STAT_ID, averageFps, true);
				});
			}
		}
	}
}
