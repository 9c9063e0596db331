/*
 * Reward cell for a one-time offer, built on the mission reward item. It sets a RewardState
 * animator enum to Ally, Item or Disabled and mirrors the icon onto an ally image. On click it
 * opens a special offer info screen for whole items that have one.
 */
using System.Linq;
using Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;
namespace UI.Screens.BaseMission
{
	public class OneTimeOfferRewardItem : MissionRewardItem
	{
		[SerializeField]
		private Image _allyIcon;

		public override StateE State
		{
			// Only the Piece state turns isPuzzle on; any other state turns it off.
			set { Animator.SetBool("isPuzzle", value == StateE.Piece); }
		}

		public void Disable()
		{
			AnimatorUtils.SetEnum(Animator, "RewardState", ItemState.Disabled);
		}

		private enum ItemState
		{
			Disabled,
			Item,
			Ally
		}

		public override void Initialize(Bonus bonus)
		{
			base.Initialize(bonus);

			var isAlly = IsAlly(bonus);
			var isItem = bonus.DataIsItem() || bonus.DataIsMoney();
			// Ally takes precedence, so a companion, or a piece whose recipe yields a companion,
			// shows as Ally. Other items and money show as Item, and anything else shows as
			// Disabled.
			var itemState = isAlly ? ItemState.Ally : isItem ? ItemState.Item : ItemState.Disabled;
			AnimatorUtils.SetEnum(Animator, "RewardState", itemState);
		}

		private static bool IsAlly(Bonus bonus)
		{
			var isItem = bonus.DataIsItem();
			var item = bonus.DataAsItem();
			if(isItem && item.Id.TypeIsCompanion())
			{
				return true;
			}
			var isPiece = isItem && item.Id.TypeIsPiece();
			if(isPiece)
			{
				var recipe = item.Id.GetRecipe();
				return recipe.OutcomeItem.IsCompanion();
			}
			return false;
		}

		protected override void SetIcon(Sprite sprite)
		{
			base.SetIcon(sprite);
			_allyIcon.sprite = sprite;
		}

		public override void OnClick()
		{
			if(_bonus.DataIsItem())
			{
				var item = _bonus.DataAsItem().Id;
				if(item != null && !item.TypeIsPiece() && SpecialOfferInfo.GetScreen(item) != ScreenType.None)
				{
					var itemInfo = item.CreateItemInfo();
					var storage = Storage.GetStorage();
					// The first recipe that produces this item, or null if there is none, goes
					// both onto the item info and into the screen context.
					var recipe = storage.ItemRecipes.Values.FirstOrDefault(someItem => someItem.OutcomeItem == item);
					itemInfo.Recipe = recipe;
					UIManager.OpenScreen(SpecialOfferInfo.GetScreen(item), Utils.WrapToContext(itemInfo, recipe));
					return;
				}
			}
			base.OnClick();
		}
	}
}
