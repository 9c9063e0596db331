/*
 * Handles an ActivateScaredMineCommand by finding the user's mine with the command's MineId and
 * pushing false into its IsAttacked stream.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;

namespace ServerSide.Handlers
{
	public class ActivateScaredMineHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			var scaredMineCommand = command as ActivateScaredMineCommand;
			if (scaredMineCommand != null)
			{
				var userInfo = UserInfo.GetUserInfo();
				var mine = userInfo.Mines.Points.FirstOrDefault(someMine => someMine.Id == scaredMineCommand.MineId);
				// An unknown mine id returns false without touching any mine or callback.
				if (mine == null)
				{
					return false;
				}

				mine.AttackInformation.IsAttacked.OnNext(false);
				return true;
			}
			UnityEngine.Debug.Log("Miss much command type");
			return false;
		}
    }
}
