namespace Tools.MRGS
{
    using ServerData;

    /// <summary> A view of the bank item which is specified </summary>
    public struct ConsumableBankItem
    {
        /// <summary> The corresponding storage item </summary>
        public readonly BankItem StorageItem;
        /// <summary> The localized price of the item </summary>
        public readonly string LocalizedPrice;

        /// <summary> Constructor </summary>
        /// <param name="storageItem"> The corresponding storage item </param>
        /// <param name="localizedPrice"> The localized price of the item </param>
        public ConsumableBankItem(BankItem storageItem, string localizedPrice)
        {
            // Both fields are readonly and fixed here. A default struct leaves both null.
            this.StorageItem = storageItem;
            this.LocalizedPrice = localizedPrice;
        }
    }

    /// <summary> The localized view of the special offer item </summary>
    public class SpecialOfferBankItem
    {
        /// <summary> The storage item which this view wrap </summary>
        public readonly Offers StorageItem;
        /// <summary> The localized price of the product </summary>
        public readonly string LocalizedPrice;
        /// <summary> The special offer product SKU </summary>
        public readonly string Sku;
        /// <summary> The price of the product in microunits of the specified currency </summary>
        public readonly long PriceMicros;

        /// <summary> Constructor </summary>
        /// <param name="storageItem"> The storage item </param>
        /// <param name="sku"> The special offer SKU </param>
        /// <param name="localizedPrice"> The localized price of the product </param>
        /// <param name="priceMicros"> The price of the product in microunits of the specified currency </param>
        public SpecialOfferBankItem(Offers storageItem, string sku, string localizedPrice, long priceMicros)
        {
            this.Sku = sku;
            // In micro-units, 1,000,000 make one currency unit, so 1990000 means 1.99.
            // LocalizedPrice is not derived from it here.
            this.PriceMicros = priceMicros;
            this.StorageItem = storageItem;
            this.LocalizedPrice = localizedPrice;
        }
    }
}
