/*
 * Immutable pairing of a storage item of type T with its store SKU, localized price text and price
 * in micros.
 */
namespace Tools.MRGS {
    public abstract class AbstractBankItem<T>
    {
        public readonly T StorageItem;
        public readonly string LocalizedPrice;
        public readonly string Sku;
        public readonly long PriceMicros;

        protected AbstractBankItem(T storageItem, string sku, string localizedPrice, long priceMicros)
        {
            StorageItem = storageItem;
            Sku = sku;
            LocalizedPrice = localizedPrice;
            PriceMicros = priceMicros;
        }
    }
}
