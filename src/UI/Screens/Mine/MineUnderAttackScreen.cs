/*
 * Shows a mine under attack. It fills the shared information panel with no state stream and shows
 * the stolen amount once. The remaining attack time is rewritten every frame from Update.
 */
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using System;
using System.Linq;
using Common;
using Common.Scheduler;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;

namespace UI.Screens.Mine
{
	[UiScreen(Type = ScreenType.MineUnderAttack)]
	public class MineUnderAttackScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private MineInformation _mineInformation;
		[SerializeField] private Text _stolenValueLabel;
		[SerializeField] private Text _stolenPeriodLabel;

		private MineInfo _mineInfo;

		public void InitWithContext(object context)
		{
			var userInfo = AuthServer.Get().UserInfo.CurrentValue;
			var globePoint = context.GetFromContext<GlobePoints>();
			var storage = Storage.GetStorage();
			_mineInformation.Intialize(storage, userInfo, globePoint, null);

			CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
			var actionToNextFrame = ScheduledActionFactory.CreateNextFrameAction(() =>
			{
				CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
			});
			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", actionToNextFrame);

			// FirstOrDefault gives null when no mine has this globe point id, so a matching mine
			// is a precondition for the next line.
			_mineInfo = userInfo.Mines.Points.FirstOrDefault(m => m.GlobePointId == globePoint.Id);

			_stolenValueLabel.text = _mineInfo.AttackInformation.StolenValue.ToString();
			UpdateStoleTime();
		}

		void Update()
		{
			UpdateStoleTime();
		}

		private void UpdateStoleTime()
		{
			_stolenPeriodLabel.text = GetRemainFlightTime();
		}

		public string GetRemainFlightTime()
		{
			// Remaining time is the attack end minus TimeManager's current time. Once the end has
			// passed, this span is negative.
			var fligthTimeRemain = (_mineInfo.AttackInformation.AttackTimeEnd.Subtract(TimeManager.Get().Now));
			return Utils.ToGameString(fligthTimeRemain, false);
		}
	}
}
