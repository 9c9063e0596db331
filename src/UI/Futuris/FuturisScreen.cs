/*
 * Futuris screen: shows progress as a percentage, fills the item slots from game settings, and
 * points the model view's camera at the ContrabandStore target, setting it again when an offer
 * screen closes. Awake subscribes and OnDestroy disposes.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;

namespace UI.Futuris
{
	[UiScreen(Type = ScreenType.FuturisScreen)]
	public class FuturisScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private RawImage _model;

		[SerializeField]
		private Text _progress;

		[SerializeField]
		private List<FuturisItemSlot> _slots;
		
		private CompositeDisposable _subscriptions;

		private UserInfo _userInfo;

		private Storage _storage;

		private void Awake()
		{
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnClosedScreen),
				_userInfo.Futuris.Progress.Subscribe(value => _progress.text = value + "%"),
			};
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Slot i gets regular item i while i is below the regular count, and the special item
		/// after that; for example, 5 slots with 4 regular items give slots 0-3 the regular items
		/// and slot 4 the special one.
		/// </summary>
		public void InitWithContext(object context)
		{
			_storage = _storage ?? (_storage = Storage.GetStorage());
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());

			ScreenModelView.SetCameraTarget(_model, ScreenType.ContrabandStore);

			for (var i = 0; i < _slots.Count; i++)
			{
				var slot = _slots[i];
				var item = i < _storage.GameSettings.FuturisRegularSlots.Count ? _storage.GameSettings.FuturisRegularSlots[i] : _storage.GameSettings.FuturisSpecialSlot;
				
				slot.Init(item);
			}
		}

		private void OnClosedScreen(ScreenType screen)
		{
			// Only these four offer screens cause the camera target to be set again.
			if (screen.IsOneOf(ScreenType.ArmorOfferScreen, ScreenType.WeaponOfferScreen, ScreenType.SpecialOffers, ScreenType.CompanionOfferScreen))
			{
				ScreenModelView.SetCameraTarget(_model, ScreenType.ContrabandStore);
			}
		}

		public void OnClick()
		{
			UIManager.OpenScreen(ScreenType.FuturisInfo, Utils.WrapToContext(false));
		}
	}
}
