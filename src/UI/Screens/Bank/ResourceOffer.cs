/*
 * One slot for a common or one-time resource offer. BankScreen calls UpdateSlot for each created
 * item, which stores the item and sets the picture, reward info, price and animator parameters.
 * OnBuyClick sends the stored item's SKU to "BankPayments.eventBuyConsumable", so UpdateSlot must
 * have run before a click.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Tools;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.Bank
{
	[RequireComponent(typeof(Animator))]
	public class ResourceOffer : MonoBehaviour
	{
		[SerializeField]
		private Image _picture;
		[SerializeField]
		private OfferRewardInformation _rewardInformation;
		[SerializeField]
		private Text _additionalDescriptionLabel;
		[SerializeField]
		private Text _priceLabel;

		private Animator _animator;

		private ConsumableBankItem _bankItem;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void UpdateSlot(ConsumableBankItem bankItem)
		{
			_bankItem           = bankItem;
			_picture.sprite     = AtlasManager.Load(bankItem.StorageItem.Picture);
			_rewardInformation.Init(_bankItem.StorageItem);
			// The additional description is shown only for one-time offers.
			_additionalDescriptionLabel.gameObject.SetActive(_bankItem.StorageItem.Type == ServerData.BankItem.TypeE.oneTimeOffer);
			_priceLabel.text    = _bankItem.LocalizedPrice;
			_animator.SetBool("isHot", _bankItem.StorageItem.Hot);
			// PicturePosition is passed unchanged to the animator's "GemsState" integer.
			// "isNoPrice" is set when the localized price is empty.
			_animator.SetInteger("GemsState", _bankItem.StorageItem.PicturePosition);
			_animator.SetBool("isNoPrice", !bankItem.LocalizedPrice.IsNonEmpty());
		}

		[UsedImplicitly]
		public void OnBuyClick()
		{
			CommandsStreams.Main.OnNext("BankPayments.eventBuyConsumable", _bankItem.StorageItem.Sku);
		}

	}
}
