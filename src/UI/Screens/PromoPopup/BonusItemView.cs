/*
 * Shows an item bonus with its title and image, plus an optional count and grade icon. The count
 * and grade fields are checked for null, but the title and image fields are required.
 */
namespace UI.Screens.PromoPopup {
	using ServerSide.Responces;

	using ServerData;

	using Tools;

	using UnityEngine;
	using UnityEngine.UI;

	public class BonusItemView : BonusLogView{
		[SerializeField]
		Image _image;

		[SerializeField]
		Text _title;

		[SerializeField]
		Text _count;

		[SerializeField]
		Image _grade;


		public override void Initialize(BonusLogItem bonusLog){
			base.Initialize(bonusLog);
			BonusItemInfo bonusItem = bonusLog as BonusItemInfo;
			if (_count != null){
				_count.text = bonusItem.Count.ToString();
			}
			if (_grade != null){
				_grade.sprite = GetGradeIcon(bonusItem.Item);
			}
			_title.text = bonusItem.Item.Title;
			_image.sprite = bonusItem.Item.LoadSprite();
		}

		/// <summary>
		/// Picks the class icon for armor, weapon or companion items, first match wins. Other items
		/// return null.
		/// </summary>
		Sprite GetGradeIcon(Item item){
			if (item.IsArmor()){
				return item.TypeAsArmor().Class.LoadIconSprite();
			}
			if (item.IsWeapon()){
				return item.TypeAsWeapon().Class.LoadIconSprite();
			}
			if (item.IsCompanion()){
				return item.TypeAsCompanion().Class.LoadIconSprite();
			}
			return null;
		}
	}
}
