/*
 * Declares event logging, purchase processing and pause handling with MRGSBankProduct data.
 * Initialize takes callbacks instead of returning a result: it either resolves with an
 * IFacebookImpl or rejects with an Exception.
 */
using System;
using MRGS;

namespace Common.Facebook
{
    public interface IFacebookImpl
    {
        void LogCompletedTutorialEvent();

        void LogAchievedLevelEvent(int level);

        void LogInitiatedCheckoutEvent(MRGSBankProduct product);

        void ProcessPurchase(MRGSBankProduct product);

        void OnApplicationPause(bool paused);

        void Initialize(Action<IFacebookImpl> resolve, Action<Exception> reject);
    }
}
