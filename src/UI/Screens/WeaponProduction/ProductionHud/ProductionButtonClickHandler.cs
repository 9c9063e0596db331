/*
 * Handles clicks on the production HUD button. If a produced item is waiting to be collected, it
 * sends a take command for the first one to the auth server; otherwise it opens the weapon
 * production screen.
 */
using ServerSide;
using ServerSide.Commands;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.WeaponProduction.ProductionHud
{
	public class ProductionButtonClickHandler : OpenScreenOnClick
	{
		protected override void PerformClickAction()
		{
			var userInfo = UserInfo.GetUserInfo();
			var storage = ServerData.Storage.GetStorage();

			ServerData.Item itemToReceive;
			if (userInfo.TryGetFirstUnreceivedProducedItem(storage, out itemToReceive))
			{
				// A successful take needs no follow-up here; failures are only logged.
				var command = new ProductionTakeItemCommand(itemToReceive.Id, true)
				{
					OnSuccess = _ =>
					{
						// do nothing
					},
					OnError = Debug.LogError
				};
				CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
			}
			else
			{
				UIManager.OpenScreen(ScreenType.WeaponProduction, null, true);
			}
		}
	}
}
