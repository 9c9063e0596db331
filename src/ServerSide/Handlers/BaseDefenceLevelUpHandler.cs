/*
 * Raises the level of a unit the user already owns by one after charging its upgrade cost, then
 * announces it on the main command stream.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerData;

namespace ServerSide.Handlers
{
	public class BaseDefenceLevelUpHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var basedefenceUpgradeUnitCommand = command as IUnitLevelUpCommand;
			if (basedefenceUpgradeUnitCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}

			var userInfo = UserInfo.GetUserInfo();
			// The unit comes from the user's base units, so its cost is taken from the linked
			// storage unit through BaseUnit.
			var unit = userInfo.BaseUnits[basedefenceUpgradeUnitCommand.UnitId];
			var upgradeCosts = unit.BaseUnit.GetUpgradeCost();
			if (!userInfo.HasEnoughMoney(upgradeCosts))
			{
				UnityEngine.Debug.LogError("HANDLER: Not Enough Money");
				return false;
			}
			userInfo.SpendMoney(upgradeCosts);

			// Example: a unit at level 3 is pushed to 4 through its Level stream.
			unit.Level.OnNext(unit.Level.CurrentValue + 1);
			CommandsStreams.Main.OnNext("BaseDefenceBarrack.UnitUpgraded");

			RemoveCommandCallbacks((CommandBase)basedefenceUpgradeUnitCommand);
			return true;
		}

		private void RemoveCommandCallbacks(CommandBase command)
		{
			command.OnSuccess = data => { };
			command.OnError = message => { };
		}
	}
}
