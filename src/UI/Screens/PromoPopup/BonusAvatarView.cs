/*
 * Promo-popup entry that, after base setup, shows the sprite and title of the avatar from a log
 * item cast to an avatar bonus.
 */
using ServerSide;
using ServerSide.Responces;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PromoPopup
{
	public class BonusAvatarView : BonusLogView
	{
		[SerializeField] private Image _image;
		[SerializeField] private Text _title;
		
		public override void Initialize (BonusLogItem bonusLog)
		{
			base.Initialize (bonusLog);

			var bonusAvatarInfo = bonusLog as BonusAvatarInfo;
			_image.sprite = bonusAvatarInfo.Avatar.LoadSprite();

			_title.text = bonusAvatarInfo.Avatar.Title;
		}
	}
}
