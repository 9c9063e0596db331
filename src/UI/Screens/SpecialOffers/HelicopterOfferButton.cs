/*
 * Button for the current helicopter offer. Each enable looks the offer up, sets its icon and
 * passes the grade id of the offered helicopter to the animator. A click opens the offer screen
 * with the offer itself as context.
 */
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens;
using UI.Screens.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers {
public class HelicopterOfferButton : MonoBehaviour {
	[SerializeField] private Image _icon;
	[SerializeField] private Animator _animator;

	private SpecialOfferInfo _activeHelicopterOffer;
	
	void OnEnable () {
		// Looked up on every enable, so the button follows the offer active at that moment; a null
		// result leaves the previous icon and grade unchanged.
		_activeHelicopterOffer = OffersUtils.GetHelicopterOffer(-1);
		if (_activeHelicopterOffer != null) {
			_icon.sprite = Tools.AtlasManager.Load(_activeHelicopterOffer.StorageOffer.Icon);
			// Only the first bonus is read, so an offer that reaches this line needs at least one
			// bonus.
			var offerGrade = _activeHelicopterOffer.StorageOffer.Bonus[0].DataAsHelicopterBonus().HelicopterId;
			_animator.SetInteger("OfferGrade", offerGrade.Grade.Id);
		}
	}
	
	public void ShowHelicopterOfferScreen () {
		if (_activeHelicopterOffer == null) {
			return;
		}

		// The screen opens only when IsHelicopterBonus passes, and the offer is passed as the
		// context without wrapping.
		if (OffersUtils.IsHelicopterBonus(_activeHelicopterOffer, -1)) {
			UIManager.OpenScreen(ScreenType.HelicopterOfferScreen, _activeHelicopterOffer, true);
		}
	}
}
}
