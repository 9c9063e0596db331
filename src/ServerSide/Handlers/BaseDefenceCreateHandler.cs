/*
 * Buys a base defence unit: it charges the storage unit's upgrade cost, adds the unit id at level
 * 1 to the user's base units, and announces the change on the main command stream.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerData;

namespace ServerSide.Handlers
{
	public class BaseDefenceCreateHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var basedefenceCreateUnitCommand = command as IUnitLevelUpCommand;
			if (basedefenceCreateUnitCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}

			var userInfo = UserInfo.GetUserInfo();
			var unit = Storage.GetStorage().BaseUnits[basedefenceCreateUnitCommand.UnitId];
			var upgradeCosts = unit.GetUpgradeCost();
			// The not-enough-money path only logs and returns false. It neither calls OnError nor
			// replaces the callbacks, unlike the success path.
			if (!userInfo.HasEnoughMoney(upgradeCosts))
			{
				UnityEngine.Debug.LogError("HANDLER: Not Enough Money");
				return false;
			}
			userInfo.SpendMoney(upgradeCosts);

			userInfo.BaseUnits.Add(basedefenceCreateUnitCommand.UnitId, 1);
			CommandsStreams.Main.OnNext("BaseDefenceBarrack.UnitUpgraded");

			RemoveCommandCallbacks((CommandBase)basedefenceCreateUnitCommand);
			return true;
		}

		private void RemoveCommandCallbacks(CommandBase command)
		{
			command.OnSuccess = data => { };
			command.OnError = message => { };
		}
	}
}
