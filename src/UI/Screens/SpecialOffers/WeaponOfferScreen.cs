/*
 * Details screen for a weapon offer. SetItem builds a WeaponInfo for the offered item and compares
 * its DPS with the user's last selected weapon of the same kind. It also shows or hides the
 * ability and kit rows. InitWithContext runs the base init, then posts commands that point the
 * character camera at this screen's RawImage and load the weapon model. OnDisable resets the
 * camera target. The ability and kit buttons open their screens for the stored item.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
	[UiScreen(Type=ScreenType.WeaponOfferScreen)]
	public class WeaponOfferScreen : ItemOfferScreen
	{
		[SerializeField]
		private RawImage _rawImage;

		[SerializeField]
		private OfferDpsCompare _dpsCompare;

		[SerializeField]
		private GameObject _abilityRow;

		[SerializeField]
		private GameObject _bundleRow;

		private WeaponInfo _weaponInfo;

		private Item _item;

		protected override ScreenType ScreenType
		{
			get
			{
				return ScreenType.WeaponOfferScreen;
			}
		}

		protected override UI.Screens.PlayerProfile.IItemInfo ItemInfo
		{
			get
			{
				return _weaponInfo;
			}
		}

		protected override void SetItem(Item item)
		{
			_item = item;
			_weaponInfo = new WeaponInfo(item, null);
			ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
			// The last selected weapon of the offered weapon's kind type is the baseline for the
			// DPS comparison.
			WeaponInfo lastWeaponInfo = userInfo.LastSelectedWeapons.GetLastWeaponInfo(_weaponInfo.ItemWeapon.Kind.Type);
			_dpsCompare.InitWithWeapon(lastWeaponInfo, _weaponInfo);
			_abilityRow.SetActive(item.Ability != null);
			// The ability row is initialized even when it is hidden because the item has no
			// ability.
			Utils.GetComponentAlways<ItemAbilityRowView>(_abilityRow).Init(item);
			_bundleRow.SetActive(item.IsIncludedInKit());
			_bundleRow.GetComponent<ItemKitRowView>().Init(item);
		}

		public override void InitWithContext(object context)
		{
			// Base init runs first. The posts below read _weaponInfo, which only SetItem assigns.
			base.InitWithContext(context);
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType);
			CommandsStreams.Main.OnNext("OfferWeaponModelController.loadWeapon", _weaponInfo.Item);
		}

		private void OnDisable()
		{
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
		}

		[UsedImplicitly]
		public void OnAbilityClick()
		{
			// Same condition as the ability row's visibility in SetItem.
			if (_item.Ability != null)
			{
				UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_item));
			}
		}

		[UsedImplicitly]
		public void OnKitClick()
		{
			// Same condition as the kit row's visibility in SetItem.
			if (_item.IsIncludedInKit())
			{
				UIManager.OpenScreen(ScreenType.ItemKit, Utils.WrapToContext(_item.GetKit()));
			}
		}
	}
}
