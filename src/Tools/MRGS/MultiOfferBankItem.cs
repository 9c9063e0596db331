/*
 * Bank item for a Multioffers storage entry that also keeps a currency string beside the SKU and
 * both prices.
 */
using ServerData;

namespace Tools.MRGS {
    
    public sealed class MultiOfferBankItem : AbstractBankItem<ServerData.Multioffers>
    {
        public readonly string Currency;

        public MultiOfferBankItem(ServerData.Multioffers storageItem, string sku, string localizedPrice, long priceMicros, string currency)
            : base(storageItem, sku, localizedPrice, priceMicros)
        {
            Currency = currency;
        }
    }
}
