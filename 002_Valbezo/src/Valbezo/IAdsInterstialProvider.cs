/*
 * Interstitial ad contract: cache by location, check whether a location is cached, show with a
 * bool callback, and handle back presses.
 */
using System;

namespace Valbezo
{
    internal interface IAdsInterstialProvider
    {
        void Initialize();
        void CacheInterstitial(string sLocation, Action<bool> completionAction);
        bool IsInterstitialCached(string sLocation);
        void ShowInterstitial(string sLocation, Action<bool> completionAction);
        void OnBackPressed();
    }
}
