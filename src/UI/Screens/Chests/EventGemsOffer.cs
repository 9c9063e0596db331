/*
 * Event offer slot that also shows the gem amount from the bank item's money bonus, after the base
 * slot update.
 */
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Chests
{
    public class EventGemsOffer : EventOffer
    {
        [SerializeField]
        private Text _gemsQuantity;

        public override void UpdateSlot(ConsumableBankItem bankItem)
        {
            base.UpdateSlot(bankItem);

            _gemsQuantity.text = bankItem.StorageItem.FindMoneyBonus().Money.ToString();
        }
    }
}
