/*
 * Reports an offer's Android and iOS payment flags and rate ids.
 */
namespace ServerData
{
    public interface IOfferBankPaymentType
    {
        bool PaymentTypesIsAndroid();
        bool PaymentTypesIsIos();

        string AndroidRateId();
        string IosRateId();
    }

}//namespace ServerData
