/*
 * Finishes a technology's study at once for a price in money code 2, derived from the study time
 * still left. It then marks the technology learned in both the user's state and the storage's
 * state.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using ServerData;

namespace ServerSide.Handlers
{
	public class BoostTechHandler : BaseHandler
	{
		public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_ACCELERATE_TECHNOLOGY_NOT_ENOUGH_MONEY";

		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			var handled = false;
			var boostTechCommand = command as BoostTechCommand;
			if (boostTechCommand != null)
			{
				var userInfo = UserInfo.GetUserInfo();
				var technology = userInfo.Technologies.Find(item => item.Id == boostTechCommand.TechnologyId);
				// timeLeft holds the current time. StudyTime minus it is the span that
				// AdminInfo.GetTimeCost turns into a price.
				var timeLeft = TimeManager.Get().Now;
				var boostPrice = AdminInfo.GetTimeCost(technology.StudyTime - timeLeft);
				var materialsCount = new UserInfo.MoneyCount(false, 2.ToString(), boostPrice);
				var price = new List<UserInfo.MoneyCount> {materialsCount};
				if (userInfo.CheckEnoughMoney(price))
				{
					technology.State.OnNext(UserInfo.Technology.StateE.Learned);
					technology.StorageTech.LearningState.OnNext(Technology.LearningStateE.Received);
					userInfo.SpendMoney(price);
					boostTechCommand.OnSuccess(new Dictionary<string, object>());
					handled = true;
				}
				else
				{
					boostTechCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
				}
				// After either outcome, later successes are ignored and later errors are only
				// logged.
				boostTechCommand.OnSuccess = data => { };
				boostTechCommand.OnError = UnityEngine.Debug.LogError;
			}
			else
			{
				UnityEngine.Debug.Log("Miss much command type");
			}
			return handled;
		}
	}
}
