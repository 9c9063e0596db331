/*
 * Screen that offers to buy, for gems, the money the player lacks. InitWithContext keeps the
 * required amounts the user does not yet have, lists each shortfall with its icon, stores it in
 * _resourcesForBuy and shows the total gem price. OnClick checks warehouse capacity for every
 * shortfall, then either sends one BuyMoneyCommand and closes the screen, or goes back with a
 * notification when any resource would overflow.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	[UiScreen(Type = ScreenType.NotEnoughResources)]
	public class NotEnoughResourcesWindow : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private Text _costLabel;

		[SerializeField]
		private ContainerManager _resources;

		private readonly Dictionary<string, int> _resourcesForBuy = new Dictionary<string, int>();

		private ServerSide.UserInfo _userInfo;

		public void InitWithContext(object context)
		{
			Storage storage = Storage.GetStorage();
			_userInfo = AuthServer.Get().UserInfo.CurrentValue;

			var moneyDict = context.GetFromContext<List<UserInfo.MoneyCount>>();
			moneyDict = moneyDict.FindAll(moneyCount =>
			{
				int countNeeds = moneyCount.Count.CurrentValue;
				int countUser = GetUserMoney(moneyCount.Code, _userInfo).Count.CurrentValue;
				return countUser < countNeeds;
			});

			float costInGems = 0;

			_resourcesForBuy.Clear();
			_resources.Clear();
			_resources.FillWithItems(moneyDict.OrderBy(count => count.MoneyType.Ord), (moneyCount, go) =>
			{
				MoneyType moneyType = storage.MoneyTypes.FindValue(type => type.Code == moneyCount.Code.ToInt());

				int countUser = GetUserMoney(moneyCount.Code, _userInfo).Count.CurrentValue;
				// Shortfall, e.g. 150 needed with 100 owned gives 50; Add throws if the same code
				// appears twice.
				int count = moneyCount.Count.CurrentValue - countUser;

				_resourcesForBuy.Add(moneyCount.Code, count);

				// Prices are summed as floats and the label rounds the total up, so 16.4 shows as
				// 17.
				costInGems += _userInfo.GetBuyPrice(2, moneyType.Code, MoneyType.GetCostInGems(moneyType, count));

				go.GetComponent<Text>().text = count.ToString();
				go.GetComponentInChildren<Image>().sprite = moneyType.LoadSmallIconSprite();
			});

			_costLabel.text = Mathf.CeilToInt(costInGems).ToString();
		}

		[UsedImplicitly]
		public void OnClick()
		{
			foreach (KeyValuePair<string, int> pair in _resourcesForBuy)
			{
				Building.Warehouse.StorageResource warehouseResource = _userInfo.GetWarehouseResource(pair.Key);
				// A resource the warehouse has no slot for is treated as unlimited.
				float countMaxResource = warehouseResource != null ? warehouseResource.Capacity : float.MaxValue;
				UserInfo.MoneyCount userMoney = GetUserMoney(pair.Key, _userInfo);
				int userMoneyCount = userMoney.Count.CurrentValue + pair.Value;
				// E.g. capacity 500, owned 480, shortfall 30: 510 exceeds 500, so nothing is
				// bought.
				bool canBuy = countMaxResource >= userMoneyCount;
				if (!canBuy)
				{
					// One overflowing resource cancels the whole purchase.
					CommandsStreams.Main.OnNext("UIManager.back");

					string error = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotifyNotEnoughStorage");
					UIManager.OpenScreen(ScreenType.Notification, Assets.Scripts.Common.Utils.WrapToContext(error));

					return;
				}
			}

			BuyMoneyCommand command = CreateBuyMoneyCommand(_resourcesForBuy);
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);

			// The screen closes right after sending; the command's success handler does nothing.
			UIManager.CloseScreen(ScreenType.NotEnoughResources);
		}

		[UsedImplicitly]
		public void OnBack()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}

		private UserInfo.MoneyCount GetUserMoney(string moneyCode, UserInfo userInfo)
		{
			// Gives null when the user has no entry for the code.
			UserInfo.MoneyCount userMoney = userInfo.Money.FirstOrDefault(money => money.Code == moneyCode.ToString());
			return userMoney;
		}

		private BuyMoneyCommand CreateBuyMoneyCommand(Dictionary<string, int> resourcesForBuy)
		{
			var command = new BuyMoneyCommand(resourcesForBuy)
			{
				OnError = OnBuyMoneyCommandError,
				OnSuccess = data =>
					{
					}
			};

			return command;
		}

		private void OnBuyMoneyCommandError(string error)
		{
			// This error code goes unlogged; every other error is logged.
			if (error != "ERROR_BUY_MONEY_NOT_ENOUGH_MONEY")
			{
				Debug.LogError(error);
			}
		}
	}
}
