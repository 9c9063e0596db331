/*
 * Event offer slot that also shows how many extra free chest openings the bank item grants, e.g.
 * "+3", before the base slot update.
 */
using Assets.Scripts.Common;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Chests
{
    public class EventAdditionalFreeChestOffer : EventOffer
    {
        [SerializeField]
        private Text _additionalChestCount;
        
        public override void UpdateSlot(ConsumableBankItem bankItem)
        {
            if (_additionalChestCount != null)
            {
                // Used without a null check; EventChestScreen only routes offers that have this
                // bonus to its free-chest container.
                var bonus = bankItem.StorageItem.FindFreeChestOpenBonus();
                _additionalChestCount.text = "+" + bonus.Amount;
            }
            
            base.UpdateSlot(bankItem);
        }
    }
}
