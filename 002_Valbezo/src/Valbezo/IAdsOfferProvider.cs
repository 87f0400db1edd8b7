/*
 * Rewarded offer contract: show an offerwall or a single offer, check offerwall coins as
 * OfferData, cache offers, report the supported ERewardedAdsType, and spend coins with a context.
 */
using System;

namespace Valbezo
{
    public interface IAdsOfferProvider
    {
        void Initialize();
        void ShowOfferwall(Action<bool> completionAction);
        void ShowOffer(Action<bool> completionAction);
        void CheckOfferwallCoins(Action<OfferData> completionAction);
        bool IsOfferAvailable();
        void CacheOffer(Action<bool> completionAction);
        ERewardedAdsType GetFeatures();
        void SpendCoins(string context, int amount);
    }
}
