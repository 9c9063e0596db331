// Stand-in for the MRGS SDK's MRGSBank: a store that knows each product asked for, where every payment fails (unpaid).
using System;
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSBank
    {
        private static MRGSBank _instance;

        public static MRGSBank getInstance()
        {
            return _instance ?? (_instance = new MRGSBank());
        }

        public MRGSBankDelegate Delegate { get; set; }

        public bool isBankAvailable()
        {
            return true;
        }

        public void loadProductsInfo(List<KeyValuePair<string, string>> products)
        {
            var loaded = new List<MRGSBankProduct>();
            // Every product gets the same fixed price and currency here, not the price the store
            // reports for it.
            foreach (var product in products)
                loaded.Add(new MRGSBankProduct { Sku = product.Key, Title = product.Key, Price = "$0.99", PriceMicros = 990000, Currency = "USD" });
            if (Delegate != null)
                Delegate.onBankProductsInfoLoaded(loaded);
        }

        public void addPayment(string sku, string type)
        {
            if (Delegate != null)
                Delegate.onBankPurchaseFailed(new MRGSBankProduct { Sku = sku }, "The store is not available");
        }

        public void setPromoProductVisibility(string sku, bool visible, Action<string> callback)
        {
            if (callback != null)
                callback(null);
        }
    }
}
