/*
 * Prepare screen for attacking a mine. It shows the mine's resource icon and a buyout price taken
 * from the context, and sets the animator's isNoRes when the user can't afford the price. The
 * context list holds the resource type as an int at index 0 and the price as a MoneyStruct at
 * index 1. Once the price is known, subscriptions watch the user's balance of that currency and
 * refresh the flag. The left button sends a buyout command for the mine and closes the screen, but
 * only when the money suffices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Money;
using ServerSide;
using ServerSide.Commands;
using Tools;
using UI.Screens.Common;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.FightPrepare.MineAttack {
[UiScreen(Type = ScreenType.MineAttackPrepare)]
public class MineAttackPrepareScreen : TransitionScreen {

	[SerializeField]
	private Image _mineResourceIcon;

	[SerializeField]
	private GameObject _resourcesContainer;

	[SerializeField]
	private ResourceItem _resourceItemPrefab;

	private List<UserInfo.MoneyCount> _buyoutPrice;
	int _mineId;

	CompositeDisposable _subscriptions;
	ResourceItem _resourceItem;

	public override void InitWithContext(object context) {
		base.InitWithContext(context);
		
		// OnEnable may run before any price is known, and then Subscribe returns early, so the
		// subscription is retried here.
		if (_subscriptions == null) {
			Subscribe();
		}
	}

	protected override void InitVisual(object context) {
		// The cast throws if the current game is not a MineFights.
		_mineId = ((MineFights)_game).MineId;

		var contextData = context.GetFromContext<List<object>>();
		var resType = (int)contextData[0];
		_mineResourceIcon.sprite = StorageAtlasExt.LoadSmallIcon(resType.ToString());

		var buyoutPriceParsed = (MoneyStruct)contextData[1];
		_buyoutPrice = new List<UserInfo.MoneyCount> { new UserInfo.MoneyCount(buyoutPriceParsed.MoneyType.Code, buyoutPriceParsed.Money) };

		// The resource item is created once and reused on later inits.
		if (_resourceItem == null) {
			_resourceItem = Instantiate<ResourceItem>(_resourceItemPrefab, _resourcesContainer.transform, false);
		}
		
		_resourceItem.Initialize(buyoutPriceParsed.MoneyType.Code, buyoutPriceParsed.Money, true);
		
		UpdateBuyoutButtonState(buyoutPriceParsed.Money);
	}

	void UpdateBuyoutButtonState(int count) {
		// Affordability is recomputed from the stored price list, not from the passed count;
		// isNoRes is true when the user is short.
		var has = UserInfo.GetUserInfo().HasEnoughMoney(_buyoutPrice);
		_animator.SetBool("isNoRes", !has);
	}

	void OnEnable() {
		if (_subscriptions == null) {
			Subscribe();
		}
	}

	void Subscribe() {
		// With no price yet there is nothing to watch; InitWithContext calls this again later.
		if (_buyoutPrice == null) {
			return;
		}

		var id = _buyoutPrice.First().MoneyType.Code;
		var priceInProfile = UserInfo.GetUserInfo().Money.Find(m => m.MoneyType.Code == id);
		_subscriptions = new CompositeDisposable {
			priceInProfile.Count.Subscribe(UpdateBuyoutButtonState),
			CommandsStreams.Main.Subscribe<bool>("TransitionView.FadeInterfaces", OnFadeInterfaces)
		};
	}

#region LeftButton

	[UsedImplicitly]
	public override void OnLeftButtonClick() {
		// When money is short, the click does nothing.
		if (UserInfo.GetUserInfo().CheckEnoughMoney(_buyoutPrice)) {
			GameCommandBase command = new BuyoutMineCommand(_mineId) {
				OnSuccess = Debug.Log,
				OnError = Debug.LogError
			};

			CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
			UIManager.CloseScreen(ScreenType.MineAttackPrepare);
		}
	}

#endregion

	void OnDisable() {
		// Setting the field to null lets the next enable or init subscribe again.
		Utils.DisposeAndSetNull(ref _subscriptions);
		CommandsStreams.Main.OnNext("CloseButton.EventSetActive", true);
		CommandsStreams.Main.OnNext("TransitionView.Clear");
	}
}
}
