/*
 * A pop-up that asks the player to confirm cancelling a companion's patrol. Show wraps the
 * companion and an optional callback into the context that InitWithContext unpacks. The
 * description shows the patrol title of the mission at the companion's globe sector and the patrol
 * duration. On confirm, the cancel command goes to the server and the screen closes without
 * waiting for the reply.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace UI.Screens.Patrol
{
	[UiScreen(Type = ScreenType.CancelPatrol)]
	public class CancelPatrolPopUp : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private SetPhrase _description;
		
		private CompanionInfo _companionInfo;
		
		private Action _onSuccess;
		
		public void InitWithContext(object context)
		{
			_companionInfo = Utils.GetFromContext<CompanionInfo>(context);
			_onSuccess = Utils.GetFromContext<Action>(context);
			var storage = Storage.GetStorage();
			var mission = storage.GlobeSectors[_companionInfo.PointId.CurrentValue].MissionId; 
			var patrolDuration = _companionInfo.PatrolDuration;
			
			_description.UpdatePhrase(mission.GetPatrolTitle(), patrolDuration.ToHoursMinutesSecondsTimerString());
		}

		[UsedImplicitly]
		public void OnCancelPatrolClick()
		{
			var command = new CancelCompanionPatrolCommand(_companionInfo.Id)
			{
				OnSuccess = _ =>
				{
					// On success the patrolling list is told to refresh before the caller's
					// callback runs.
					CommandsStreams.Main.OnNext("PatrollingCompanionsList.RefreshList");
					_onSuccess?.Invoke();
					// The callback is cleared after it runs, so it fires at most once.
					_onSuccess = null;
				},
				OnError = e =>
				{
					Debug.LogError(e);
					_onSuccess = null;
				}
			};

			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
			
			// This runs right after sending the command, so the screen closes before the server
			// answers.
			CommandsStreams.Main.OnNext("UIManager.back");
		}

		public static void Show(CompanionInfo companionInfo, Action onSuccess = null)
		{
			UIManager.OpenScreen(ScreenType.CancelPatrol, Utils.WrapToContext(companionInfo, onSuccess), false, false);
		}
	}
}
