/*
 * Builds a user's mine after checking that storage defines its required depth level and that the
 * user can pay its build price. It then spends the money and force-builds the mine at its globe
 * point.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.Commands;
using ServerData;

namespace ServerSide.Handlers
{
	public class BuildMineHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			var mineCommand = command as MineBuildCommand;
			if (mineCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}
			var handled = false;
			var storage = Storage.GetStorage();
			var userInfo = AuthServer.Get().UserInfo.CurrentValue;
			var mineUserInfo = userInfo.Mines.Points.FirstOrDefault(m => m.Id == mineCommand.MineId);
			if (mineUserInfo != null)
			{
				// Levels are counted from 1 here. With 5 levels, RequiredDepthLevel 5 passes (4 <
				// 5) and 6 fails (5 >= 5).
				if (mineUserInfo.RequiredDepthLevel - 1 >= storage.MinesSettings.Levels.Count)
				{
					command.OnError("ERROR_MINE_LEVEL_NOT_AVAILABLE");
				}
				else
				{
					var buildPrice = mineUserInfo.GetBuildPrice();
					var buildPriceUsable = UserInfo.MoneyCount.CreateFromServerMoneyCounts(buildPrice, money => money.Data.MoneyType.Code.ToString(), money => money.Data.Money);
					var missingMoney = userInfo.GetMissingMoney(buildPriceUsable);
					// Success does not call OnSuccess. Errors reach the original OnError before
					// the callbacks are replaced below.
					if (missingMoney.Count == 0)
					{
						handled = true;
						userInfo.SpendMoney(buildPriceUsable);
						userInfo.Mines.ForceBuildMine(mineUserInfo.GlobePointId);
					}
					else
					{
						command.OnError("ERROR_MINE_BUILD_NOT_ENOUGH_MONEY");
					}
				}
			}
			else
			{
				command.OnError("ERROR_MINE_NOT_FOUND");
			}
			mineCommand.OnSuccess = data => { };
			mineCommand.OnError = UnityEngine.Debug.LogError;
			return handled;
		}
	}
}
