/*
 * Builds a "usePromoCode" command that sends the promo code string under "code", unchanged and
 * unchecked.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class UsePromoCode : GameCommandBase
    {
        public const string EVENT = "usePromoCode";

        public UsePromoCode(string promoCode) :
            base("usePromoCode")
        {
            PromoCode = promoCode;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("code")]
        public string PromoCode { get; private set; }
    }
}
