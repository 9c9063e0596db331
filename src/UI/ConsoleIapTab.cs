/*
 * Builds a debug console tab with one button per purchasable product id in the game's storage,
 * where each button starts a test product load through the MRGS bank. Start posts a command on the
 * main command stream with OnGetStorageAndServer as its callback. That callback collects bank item
 * and offer SKUs, tags each one "cons", and fills the container with one button per pair.
 */
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;

namespace UI
{
    public class ConsoleIapTab : MonoBehaviour
    {
        [SerializeField] private ContainerManager _container;

        void Start()
        {
            // The method is cast to an explicit delegate type so it can be passed as the command
            // argument, and the button list is built only when that callback is invoked.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getStorageAndServer", (System.Action<Storage, AuthServer>) OnGetStorageAndServer);
        }

        private void OnGetStorageAndServer(Storage storage, AuthServer authServer)
        {
            // Offers are filtered on Sku before SelectMany, so an offer with only a DiscountSku
            // adds nothing; duplicates are kept, so a SKU shared by two entries gets two buttons.
            var allShopPurchaseIds = storage.BankItems.Values
                .Where(it => !string.IsNullOrEmpty(it.Sku))
                .Select(it => new System.Collections.Generic.KeyValuePair<string, string>(it.Sku, "cons"))
                .Concat(storage.Offers.Values
                    .Where(it => !string.IsNullOrEmpty(it.Sku))
                    .SelectMany(offer =>
                    {
                        var offerSku = System.Linq.Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, string>>();

                        if (Utils.IsNonEmpty(offer.Sku))
                        {
                            offerSku = Enumerable.Repeat(new System.Collections.Generic.KeyValuePair<string, string>(offer.Sku, "cons"), 1);
                        }

                        if (Utils.IsNonEmpty(offer.DiscountSku))
                        {
                            // An offer with both SKUs yields two pairs, the regular SKU first.
                            offerSku = offerSku.Concat(
                                new[] {new System.Collections.Generic.KeyValuePair<string, string>(offer.DiscountSku, "cons")});
                        }

                        return offerSku;
                    }))
                .ToList();

            _container.FillWithItems(allShopPurchaseIds, (pair, go) =>
            {
                var text = go.GetComponentInChildren<UnityEngine.UI.Text>();
                text.text = pair.Key;
                text.resizeTextForBestFit = true;

                go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    // Only the clicked pair is sent, so each press loads exactly one product.
                    var testPurchaseIds = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                    {
                        pair
                    };

                    Debug.Log(Utils.F("<color=lime><b>>>> Test payment {0} ({1})</b></color>", pair.Key, pair.Value));
                    MRGS.MRGSBank.getInstance().loadProductsInfo(testPurchaseIds);
                });
            });
        }
    }
}
