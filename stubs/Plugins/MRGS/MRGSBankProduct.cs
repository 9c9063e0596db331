// Stand-in for the MRGS SDK's MRGSBankProduct: a store product as the store describes it.
namespace MRGS
{
    public class MRGSBankProduct
    {
        public string Sku { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
        public long PriceMicros { get; set; }
        public string Currency { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", Sku, Title, Price);
        }
    }
}
