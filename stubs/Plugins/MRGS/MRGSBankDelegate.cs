// Stand-in for the MRGS SDK's MRGSBankDelegate: the store's answers to product and payment requests.
using System.Collections.Generic;

namespace MRGS
{
    public interface MRGSBankDelegate
    {
        void onBankProductsInfoLoaded(List<MRGSBankProduct> products);
        void onBankPurchaseSuccess(MRGSBankProduct product);
        void onBankPurchaseFailed(MRGSBankProduct product, string description);
    }
}
