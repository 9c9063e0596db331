/*
 * Controls the visibility of a purchase block in the consumable selection panel. On each enable
 * the block is shown only while the PvP state is Prepare. After that, the
 * EVENT_SET_PURCHASE_ACTIVE bool can show or hide it. Clicking the panel broadcasts the deactivate
 * event that FightPrepareConsumableButton instances listen to.
 */
using Assets.Scripts.Common;

using UnityEngine;

using Yarx;

using UI.Screens.FightPrepare.Pvp;

namespace UI.Screens.FightPrepare {
    public class FightPrepareConsumableSelection : MonoBehaviour {
        public const string EVENT_SET_PURCHASE_ACTIVE = "FightPrepareConsumableSelection.EventSetPurchaseActive";

        [SerializeField]
        private GameObject _purchaseMoreBlock;

        private CompositeDisposable _subscriptions;

        private void Awake() {
            _subscriptions = new CompositeDisposable();
            // Subscribed in Awake so the event still applies while the panel is disabled; the next
            // OnEnable recomputes visibility from the PvP state.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SET_PURCHASE_ACTIVE, OnEventSetPurchaseActive));
        }

        private void OnEnable() {
            if (_purchaseMoreBlock != null) {
                var isActive = PvpController.GetState() == PvpController.PvpState.Prepare;
                _purchaseMoreBlock.SetVisible(isActive);
            }
        }

        private void OnEventSetPurchaseActive(bool active) {
            if(_purchaseMoreBlock != null) {
                _purchaseMoreBlock.SetVisible(active);
            }
        }

        private void OnDestroy() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnClick() {
            CommandsStreams.Main.OnNext("FightPrepareScreen.eventConsumableDeactivate");
        }
    }
}
