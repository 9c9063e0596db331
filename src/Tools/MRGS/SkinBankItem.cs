/*
 * Bank item binding a BaseSkins storage entry to its SKU and prices, adding nothing to the base.
 */
using ServerData;

namespace Tools.MRGS {
    public class SkinBankItem : AbstractBankItem<ServerData.BaseSkins>
    {
        public SkinBankItem(ServerData.BaseSkins storageItem, string sku, string localizedPrice, long priceMicros)
            : base(storageItem, sku, localizedPrice, priceMicros)
        {
        }
    }
}
