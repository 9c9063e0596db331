/*
 * Slot for a social-network offer paid through a link. UpdateSlot fills the reward info, title,
 * picture and animator "OfferState" from the bank item. OnClick opens the link's URL, then sends a
 * BankBonusCommand for the item's id to the auth server stream; on success, the item's money
 * bonuses are shown in a resource popup.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace UI.Screens.Bank {

    [RequireComponent(typeof(Animator))]
    public class SocialNetworkOffer : MonoBehaviour {
        [SerializeField]
        private OfferRewardInformation _rewardInformation;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Image _socNetPicture;

        private Animator _animator;

        private BankItem _bankItem;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void UpdateSlot(BankItem bankItem)
        {
            _bankItem        = bankItem;
            _rewardInformation.Init(bankItem);
            _title.text      = bankItem.Title;
            _socNetPicture.sprite = AtlasManager.Load(bankItem.Picture);
            _animator.SetInteger("OfferState", bankItem.PicturePosition);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            // Reads only the first payment type, as a link. An empty URL skips opening the
            // browser, but the bonus command is still sent.
            var linkPaymentType = _bankItem.PaymentTypes.First().PaymentTypesAsLink();
            if (linkPaymentType.Address.Url.IsNonEmpty())
                Application.OpenURL(linkPaymentType.Address.Url);
            var command = new BankBonusCommand(_bankItem.Id);
            command.OnSuccess = OnSuccess;
            // Failures are only logged, and no popup opens.
            command.OnError = Debug.LogError;
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        private void OnSuccess(Dictionary<string, object> resp)
        {
            // The response is ignored, and the popup lists the locally held item's money bonuses.
            // An item with one money bonus and one other bonus shows one entry; an item with no
            // money bonus shows no popup.
            var moneyBonus = _bankItem.Bonus.FindAll(bonus => bonus.DataIsMoney());
            if (moneyBonus.Count <= 0) return;
            var moneyBonusData = moneyBonus.ConvertAll(input => input.DataAsMoney().Data);
            UIManager.OpenScreen(ScreenType.GetResourcePopup, moneyBonusData, false);
        }
    }
}
