// Stand-in for the MRGS SDK's MRGSBank: a store with no products and no paid purchase unless a test sets them.
using System;
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSBank
    {
        private static MRGSBank _instance;
        private static readonly Dictionary<string, MRGSBankProduct> _testProducts = new Dictionary<string, MRGSBankProduct>();
        private static readonly HashSet<string> _testPaidSkus = new HashSet<string>();

        public static MRGSBank getInstance()
        {
            return _instance ?? (_instance = new MRGSBank());
        }

        /// <summary>Test hook: the store knows this product from now on.</summary>
        public static void AddProductForTest(MRGSBankProduct product)
        {
            _testProducts[product.Sku] = product;
        }

        /// <summary>Test hook: the next payments for this sku succeed.</summary>
        public static void SetPaidForTest(string sku, bool paid)
        {
            if (paid)
                _testPaidSkus.Add(sku);
            else
                _testPaidSkus.Remove(sku);
        }

        /// <summary>Test hook: forgets the test products and payments.</summary>
        public static void ResetForTest()
        {
            _testProducts.Clear();
            _testPaidSkus.Clear();
            _instance = null;
        }

        public MRGSBankDelegate Delegate { get; set; }

        public readonly List<KeyValuePair<string, string>> RequestedProducts = new List<KeyValuePair<string, string>>();
        public readonly List<KeyValuePair<string, string>> Payments = new List<KeyValuePair<string, string>>();
        public readonly Dictionary<string, bool> PromoProductVisibility = new Dictionary<string, bool>();

        public bool isBankAvailable()
        {
            return true;
        }

        public void loadProductsInfo(List<KeyValuePair<string, string>> products)
        {
            var loaded = new List<MRGSBankProduct>();
            foreach (var product in products)
            {
                RequestedProducts.Add(product);
                MRGSBankProduct known;
                if (_testProducts.TryGetValue(product.Key, out known))
                    loaded.Add(known);
            }
            if (Delegate != null)
                Delegate.onBankProductsInfoLoaded(loaded);
        }

        public void addPayment(string sku, string type)
        {
            Payments.Add(new KeyValuePair<string, string>(sku, type));
            MRGSBankProduct product;
            if (!_testProducts.TryGetValue(sku, out product))
                product = new MRGSBankProduct { Sku = sku };
            if (Delegate == null)
                return;
            if (_testPaidSkus.Contains(sku))
                Delegate.onBankPurchaseSuccess(product);
            else
                Delegate.onBankPurchaseFailed(product, "The store is not available");
        }

        public void setPromoProductVisibility(string sku, bool visible, Action<string> callback)
        {
            PromoProductVisibility[sku] = visible;
            if (callback != null)
                callback(null);
        }
    }
}
