/*
 * Shows one bonus-log entry by handing it to the sub-view that fits its type, and sets the
 * animator's RewardType integer from the bonus category. Initialize sets that parameter only while
 * the object is active in the hierarchy. OnEnable sets it again when the object is enabled later
 * with a log already stored.
 */
using System;
using UnityEngine;

namespace UI.Screens.PromoPopup
{
	public class BonusView : BonusLogView
	{
		/// <summary>
		/// Values start at -1, so the animator receives -1 for Unknown, 0 for Consumables and 4 for
		/// Money.
		/// </summary>
		public enum BonusType
		{
			Unknown = -1,
			Consumables,
			Companion,
			WeaponOrArmor,
			Avatar,
			Money
		}

		public const string BONUS_TYPE_ANIMATOR_INT = "RewardType";

		[SerializeField]
		private BonusItemView _bonusLogItem;

		[SerializeField]
		private BonusMoneyView _bonusMoneyView;

		[SerializeField]
		private BonusAvatarView _bonusAvatarView;

		[SerializeField]
		private Animator _animator;

		public override void Initialize(ServerSide.Responces.BonusLogItem bonusLog)
		{
			base.Initialize(bonusLog);
			BonusLogView bonusLogView = this.GetView(bonusLog);
			bonusLogView.Initialize(bonusLog);
			if (base.gameObject.activeInHierarchy)
			{
				this._animator.SetInteger("RewardType", (int)this.GetBonusType(bonusLog));
			}
		}

		private void OnEnable()
		{
			if (this._bonusLog != null)
			{
				this._animator.SetInteger("RewardType", (int)this.GetBonusType(this._bonusLog));
			}
		}

		/// <summary>
		/// An Item log that is not a BonusItemInfo gives Unknown. Any type other than Item, Avatar
		/// or Money is logged and then throws NotSupportedException.
		/// </summary>
		private BonusView.BonusType GetBonusType(ServerSide.Responces.BonusLogItem bonusLog)
		{
			switch (bonusLog.Type)
			{
			case ServerSide.Responces.BonusLogItem.TypeE.Item:
			{
				ServerSide.Responces.BonusItemInfo bonusItemInfo = bonusLog as ServerSide.Responces.BonusItemInfo;
				if (bonusItemInfo == null)
				{
					return BonusView.BonusType.Unknown;
				}
				ServerData.Item item = bonusItemInfo.Item;
				return BonusView.GetItemBonusType(item);
			}
			case ServerSide.Responces.BonusLogItem.TypeE.Avatar:
				return BonusView.BonusType.Avatar;
			case ServerSide.Responces.BonusLogItem.TypeE.Money:
				return BonusView.BonusType.Money;
			default:
				UnityEngine.Debug.LogWarning(bonusLog.Type);
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Weapon and armor are checked first, then companion, then grenade, launcher or medic
		/// item. Anything else is Unknown.
		/// </summary>
		private static BonusView.BonusType GetItemBonusType(ServerData.Item item)
		{
			if (item.IsWeapon() || item.IsArmor())
			{
				return BonusView.BonusType.WeaponOrArmor;
			}
			if (item.IsCompanion())
			{
				return BonusView.BonusType.Companion;
			}
			if (item.IsGrenade() || item.IsLauncher() || item.IsMedicItem())
			{
				return BonusView.BonusType.Consumables;
			}
			return BonusView.BonusType.Unknown;
		}

		private BonusLogView GetView(ServerSide.Responces.BonusLogItem bonusLog)
		{
			ServerSide.Responces.BonusLogItem.TypeE type = bonusLog.Type;
			if (type == ServerSide.Responces.BonusLogItem.TypeE.Item)
			{
				return this._bonusLogItem;
			}
			switch (type)
			{
			case ServerSide.Responces.BonusLogItem.TypeE.Money:
				return this._bonusMoneyView;
			case ServerSide.Responces.BonusLogItem.TypeE.Avatar:
				return this._bonusAvatarView;
			default:
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Pushes the show-next event onto the main command stream.
		/// </summary>
		public void OnShowNext()
		{
			CommandsStreams.Main.OnNext(BonusLogView.EVENT_SHOW_NEXT);
		}
	}
}
