using System;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// One offer button: its type, the context it opens with and the time it started.
    /// </summary>
    public class OfferAdapter
    {
        private readonly OfferIsNewChecker _isNewChecker;

        public OfferAdapter(OfferButtonType offerType, object context, DateTime startTime)
        {
            OfferType = offerType;
            Context = context;
            StartTime = startTime;
            _isNewChecker = new OfferIsNewChecker(offerType, context);
        }

        public OfferButtonType OfferType { get; private set; }

        public object Context { get; private set; }

        public DateTime StartTime { get; private set; }

        public void MarkAsShown()
        {
            _isNewChecker.UpdateShowTime();
        }
    }
}
