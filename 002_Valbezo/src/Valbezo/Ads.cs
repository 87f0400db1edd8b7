/*
 * Runs all in-game ads from one lazily created shared instance. InitAllAds decides whether ads may
 * run, fills the interstitial and offer provider lists from the enabled plugins, initializes each
 * provider and starts caching. Public show and cache requests answer false at once when ads are
 * off, no provider fits, or a request of the same kind is still in flight. Otherwise they set a
 * busy flag and hand off to private loops that walk a provider list from a remembered index,
 * wrapping with modulo, until one provider succeeds or the loop comes back to where it started.
 * Each busy flag is cleared inside the completion callback, so it stays set until a provider
 * answers. Coin checks use two calls: CheckRewardedCoinsOnAds collects OfferData from every offer
 * provider, refusing a second check only while a pass runs, and SpendRewardCoins spends the list
 * of the last check; a new check replaces a check that was never spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Valbezo
{
    /// <summary>
    /// Holds all ad state on a single instance. The static members only read or create that
    /// instance; every other member works on its fields.
    /// </summary>
    public class Ads
    {
        /// <summary>
        /// Created on the first read of Instance. IsEnable reads it without creating it.
        /// </summary>
        static Ads _instance = null;

#region Private data
        /// <summary>
        /// False until InitAllAds passes every check and finds at least one provider; DisableAds
        /// sets it back to false.
        /// </summary>
        bool _bAdsEnabled;

        // Banner 
        bool _bDisplayingBanner;

        // Interstitial
        List<IAdsInterstialProvider> _interstitialProviders;
        /// <summary>
        /// Stays false unless the build config turns it on. When true, a successful show is
        /// followed by a fresh cache request.
        /// </summary>
        bool _bAutoCache;
        /// <summary>
        /// When true, ShowInterstitialPrivate skips providers whose IsInterstitialCached is false.
        /// When false, the first provider visited is shown whether or not it has an ad cached.
        /// </summary>
        bool _bDoNotDisplayedAdIfNotCached;
        bool _isAlreadyCachingInterstitial;
        /// <summary>
        /// The current index is advanced before each attempt, so a round begins with the provider
        /// after the last one used. The start index records the last success, and a failing round
        /// stops when the current index comes back to it.
        /// </summary>
        int _currentCacheInterstitialIndice;
        int _startCacheInterstitialIndice;
        bool _isAlreadyShowingInterstitial;
        /// <summary>
        /// The current index names the next provider to try, not the last one tried. After each
        /// search the start index is set to it, which gives the next search exactly one full lap.
        /// </summary>
        int _currentShowInterstitialIndice;
        int _startShowInterstitialIndice;

        // Banner
        IAdsBannerProvider _bannerProvider;

        // Offerwall & rewarded video
        List<IAdsOfferProvider> _offerProviders;
        bool _isAlreadyShowingOffer;
        int _currentShowOfferIndice;
        /// <summary>
        /// Same roles as the interstitial show indices, applied to the offer provider list.
        /// </summary>
        int _startShowOfferIndice;
        bool _isAlreadyCachingOffer;
        /// <summary>
        /// Same roles as the interstitial cache indices, applied to the offer provider list.
        /// </summary>
        int _currentCacheOfferIndice;
        int _startCacheOfferIndice;

        // Brandboost
        BrandBoostAndroid _brandBoost;

        // Coins checker
        bool _isAlreadyCheckingCoinsOnAds;
        bool _isCheckCoinsPassRunning;
        /// <summary>
        /// Advanced before each provider is asked. A pass ends when the index wraps to 0, so
        /// provider 0 is visited last and the next pass starts from 0 again.
        /// </summary>
        int _currentCheckCoinsIndice;
        /// <summary>
        /// Gathers the non-zero results of one coin pass. It is cleared after the list has been
        /// passed to the completion.
        /// </summary>
        List<OfferData> serverCoinsAvailableForPlayerList = new List<OfferData>();

        public Ads ()
        {
            _bAdsEnabled = false;
        }

#endregion

#region Public API
        /// <summary>
        /// Returns false without creating the instance, so it can be polled before InitAllAds has
        /// run.
        /// </summary>
        static public bool IsEnable
        {
            get
            {
                return (_instance != null) ? _instance._bAdsEnabled : false;
            }
        }

        /// <summary>
        /// Creates the instance on the first read; every later read returns that same object.
        /// </summary>
        static public Ads Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Ads();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stores the opt-out under the player key adsDisabled, so the next InitAllAds also leaves
        /// ads off, then hides any banner. Providers that are already initialized are left as they
        /// are.
        /// </summary>
        public void DisableAds()
        {
            _bAdsEnabled = false;
            UserSettingsSystem.CurrentSave.SetStoredValue(Valbezo.EEnvDict.Player, "adsDisabled", true);
            HideBanner();
        }

#region API Initialization
        /// <summary>
        /// Must run before the other ad calls, because the provider lists are created only here and
        /// the private loops index them directly. The lists are created before the enable checks,
        /// so when ads are off they still exist, stay empty, and every request answers false.
        /// </summary>
        public void InitAllAds()
        {
            _interstitialProviders = new List<IAdsInterstialProvider>();
            _offerProviders = new List<IAdsOfferProvider>();

            // The checks run in this order and the first match wins: build switch, age rule,
            // premium build, and finally the player's stored opt-out written by DisableAds.
            if (PlatformBridge.Instance.GetBuildConfigVariable("valbezo.ads.disable") == "true")
            {
                _bAdsEnabled = false;
            }
            else if (LegalTermsSystem.Instance.AgeCriteriaMet == false)
            {
                _bAdsEnabled = false;
            }
            else if (BuildConfigVariables.Instance.GetVariable("valbezo.application.type") == "premium")
            {
                _bAdsEnabled = false;
            }
            else
            {
                bool adsDisabled = false;
                UserSettingsSystem.CurrentSave.GetStoredValue(Valbezo.EEnvDict.Player, "adsDisabled", out adsDisabled);
                _bAdsEnabled = !adsDisabled;
            }

            // Returns before any provider is created, so even with plugins enabled the lists stay
            // empty.
            if (_bAdsEnabled == false)
            {
                Debug.Log("[Ads] Ads are disabled");
                return;
            }

            // Chartboost interstitials & offers
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.chartboost"))
            {
                // The order of these blocks sets each provider's list index, and that index is the
                // order in which the rotation loops visit providers.
                ValbezoDebug.Log("[Ads] Chartboost enabled");
                ChartboostAndroid driver = new ChartboostAndroid();
                _interstitialProviders.Add(driver);
            }

            // GARTARO ads interstitials
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.ads"))
            {
                ValbezoDebug.Log("[Ads] GARTARO ads enabled");
                GartaroAdsAndroid driver = new GartaroAdsAndroid();
                _interstitialProviders.Add(driver);
            }

            // Tapjoy
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.tapjoy"))
            {
                ValbezoDebug.Log("[Ads] Tapjoy enabled");
                TapjoyAndroid driver = new TapjoyAndroid();
                _offerProviders.Add(driver);
            }

            // TokenAds
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.tokenads"))
            {
                ValbezoDebug.Log("[Ads] TokenAds enabled");
                TokenAdsAndroid driver = new TokenAdsAndroid();
                _offerProviders.Add(driver);
            }

            // Applifier
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.applifier"))
            {
                ValbezoDebug.Log("[Ads] Applifier enabled");
                ApplifierAndroid driver = new ApplifierAndroid();
                _offerProviders.Add(driver);
            }

            // MoPub
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.mopub"))
            {
                ValbezoDebug.Log("[Ads] MoPub enabled");
                _bannerProvider = new MoPubAndroid();
            }

            // Metaps
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.metaps"))
            {
                ValbezoDebug.Log("[Ads] Metaps enabled");
                MetapsAndroid driver = new MetapsAndroid();
                _offerProviders.Add(driver);
            }

            // Flurry
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.flurry") && PlatformBridge.Instance.GetBuildConfigVariable("valbezo.flurry.ads.available") == "true")
            {
                // Flurry needs both the plugin and the build variable flurry.ads.available set to
                // exactly "true".
                ValbezoDebug.Log("[Ads] FlurryAds enabled");
                FlurryAppCircleAndroid driver = new FlurryAppCircleAndroid();
                _offerProviders.Add(driver);
            }

            // MillenialMedia
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.millenialmedia"))
            {
                ValbezoDebug.Log("[Ads] MillenialMediaAds enabled");
                MillenialMediaAndroid driver = new MillenialMediaAndroid();
                _interstitialProviders.Add(driver);
            }

            // BrandBoost
            if (PlatformBridge.Instance.IsPluginEnabled("valbezo.brandboost"))
            {
                ValbezoDebug.Log("[Ads] BrandBoost enabled");
                // BrandBoost belongs to neither list and is reached only through
                // ShowBrandBoostOffer and IsBrandBoostOfferAvailable.
                _brandBoost = new BrandBoostAndroid();
            }

            // FakeAds
            if (PlatformBridge.Instance.IsPluginEnabled("com.valbezo.fakeads"))
            {
            }

            // Global ads options
            if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.ads.autocache"))
            {
                _bAutoCache = true;
            }

            if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.ads.doNotDisplayAdIfNotCached"))
            {
                _bDoNotDisplayedAdIfNotCached = true;
            }

            ValbezoDebug.Log("[Ads] Autocache is " + (_bAutoCache ? "enabled" : "disabled"));
            ValbezoDebug.Log("[Ads] doNotDisplayAdIfNotCached is " + (_bDoNotDisplayedAdIfNotCached ? "true" : "false"));

            // Counts the banner, offer and interstitial providers together. If the total is zero,
            // ads are switched off even though every enable check passed.
            int providersCount = 0;

            // Banner
            if (_bannerProvider != null) {
                _bannerProvider.Initialize();
                providersCount++;
            }

            // Offer
            foreach(IAdsOfferProvider provider in _offerProviders)
            {
                provider.Initialize();
                providersCount++;
            }

            // Interstitial
            foreach(IAdsInterstialProvider provider in _interstitialProviders)
            {
                provider.Initialize();
                providersCount++;
            }

            if(providersCount == 0)
            {
                ValbezoDebug.Log("[Ads] Disabling ads because no provider defined.");
                _bAdsEnabled = false;
                return;
            }


            // If we use interstitial, we plan to cache something now
            if (_bAdsEnabled)
            {
                if (_interstitialProviders != null) {
                    if(_interstitialProviders.Count >= 2)
                    {
                        // We start at indice 1 because providers[0] is the one
                        // who requested the cache, not the one who might show an
                        // interstitial, we start at the next one to distribute
                        // the pressure
                        _startShowInterstitialIndice = _currentShowInterstitialIndice = 1;
                    }


                    // Each interstitial provider is asked once, directly, with an empty location
                    // and no callback. This bypasses the busy flag and the rotation used by
                    // CacheInterstitial, so all providers start caching at the same time.
                    foreach (IAdsInterstialProvider provider in _interstitialProviders)
                    {
                        provider.CacheInterstitial("", null);
                    }
                }
            }

            // If we use offer, we plan to cache something now
            if(_offerProviders != null)
            {
                // Offer providers are asked to cache in the same direct way. Their results are not
                // observed.
                foreach(IAdsOfferProvider provider in _offerProviders)
                {
                    provider.CacheOffer(null);
                }
            }
        }

#endregion

#region Interstitials
        /// <summary>
        /// Calls completionAction exactly once on every path, and with false when ads are off, no
        /// provider exists or a cache is already running. The wrapper clears the busy flag before
        /// it forwards the result, so a caller may start a new cache from inside its own callback.
        /// </summary>
        public void CacheInterstitial(string sLocation, Action<bool> completionAction)
        {
            if (_bAdsEnabled == false)
            {
                ValbezoDebug.LogWarning("[Ads] Ads is disabled.");
                if (completionAction != null)
                {
                    completionAction(false);
                }
                return;
            }

            if (_interstitialProviders != null && _interstitialProviders.Count > 0)
            {
                if (_isAlreadyCachingInterstitial == true)
                {
                    ValbezoDebug.LogError("[Ads] We are already caching an interstistial provider! Skipping.");
                    if (completionAction != null)
                    {
                        completionAction(false);
                    }
                }
                else
                {
                    _isAlreadyCachingInterstitial = true;
                    CacheInterstitialPrivate(sLocation, delegate(bool res) { _isAlreadyCachingInterstitial = false; if (completionAction != null) { completionAction(res); }; });
                }
            }
            else
            {
                ValbezoDebug.Log("[Ads] No interstitial provider defined, ignoring cache interstitial request.");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }

        /// <summary>
        /// Installed as the back-key handler while an interstitial is open. The press goes to every
        /// interstitial provider, not only the one showing.
        /// </summary>
        void ManageBackNavigation() {

            foreach (var interstitialProvider in _interstitialProviders) {
                interstitialProvider.OnBackPressed();
            }
        }

        /// <summary>
        /// Blocks input and redirects back navigation before any check, then wraps
        /// onCompletionAction so that every exit undoes both. This includes the early false results
        /// for disabled, busy or missing providers.
        /// </summary>
        public void ShowInterstitial(string sLocation, Action<bool> onCompletionAction)
        {
            NotificationsManager.InputDisabled = true;
            KeyboardNavigation.backNavigationHandler = ManageBackNavigation;

            Action<bool> completionAction = (result) => {
                KeyboardNavigation.backNavigationHandler = null;
                NotificationsManager.InputDisabled = false;
                if (onCompletionAction != null)
                {
                    onCompletionAction(result);
                }
            };

            if (_bAdsEnabled == false)
            {
                ValbezoDebug.LogWarning("[Ads] Ads are disabled. Not showing interstitials.");
                if (completionAction != null)
                {
                    completionAction(false);
                }
                return;
            }

            if (_interstitialProviders != null && _interstitialProviders.Count > 0)
            {
                if (_isAlreadyShowingInterstitial == true)
                {
                    ValbezoDebug.LogError("[Ads] We are already showing an interstistial provider! Skipping.");
                    if (completionAction != null)
                    {
                        completionAction(false);
                    }
                }
                else
                {
                    // The flag is cleared only when a provider reports back, or when
                    // ShowInterstitialPrivate finds no eligible provider and answers false.
                    _isAlreadyShowingInterstitial = true;
                    ShowInterstitialPrivate(sLocation, delegate(bool res) { _isAlreadyShowingInterstitial = false; if (completionAction != null) { completionAction(res); }; });
                }
            }
            else
            {
                ValbezoDebug.Log("[Ads] No interstitial provider defined, ignoring interstitial request.");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }
#endregion

#region Banner
        public bool DisplayingBanner { get { return _bDisplayingBanner; } }

        /// <summary>
        /// Does nothing when there is no banner provider or ads are off. DisplayingBanner turns
        /// true only after the provider has been asked to show.
        /// </summary>
        public void ShowBanner(string sLocation)
        {
            if (_bannerProvider != null && _bAdsEnabled)
            {
                _bannerProvider.ShowBanner(sLocation);
                _bDisplayingBanner = true;
            }
        }

        /// <summary>
        /// Runs even with ads disabled, so DisableAds can remove a banner that is already up. The
        /// flag is cleared whether or not a provider exists.
        /// </summary>
        public void HideBanner()
        {
            if (_bannerProvider != null)
            {
                _bannerProvider.HideBanner();
            }
            _bDisplayingBanner = false;
        }

        /// <summary>
        /// Returns 0 when ads are off or no banner provider exists, so callers need no separate
        /// check; the ratio getter below follows the same rule.
        /// </summary>
        public int GetBannerAdsHeightInPixels()
        {
            if (_bannerProvider != null && _bAdsEnabled)
            {
                return _bannerProvider.GetBannerAdsHeightInPixels();
            }
            return 0;
        }

        public float GetBannerAdsHeightInRatio()
        {
            if (_bannerProvider != null && _bAdsEnabled)
            {
                return _bannerProvider.GetBannerAdsHeightInRatio();
            }
            return 0.0f;
        }
#endregion

#region Offerwall & Rewarded Video
        /// <summary>
        /// Treats the type as bit flags. A provider counts for a type only if its GetFeatures mask
        /// has that bit and IsOfferAvailable is true. Example: one provider with only the wall bit
        /// and an offer ready gives wall true and video false, so ANY returns true and OFFER_VIDEO
        /// returns false.
        /// </summary>
        public bool IsRewardedAdsAvailable(ERewardedAdsType type)
        {
            bool isWallAvailable = false;
            bool isOfferVideoAvailable = false;

            if (_offerProviders != null)
            {
                foreach (IAdsOfferProvider provider in _offerProviders)
                {
                    isOfferVideoAvailable    |= ((provider.GetFeatures() & ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO) != 0) && provider.IsOfferAvailable();
                    isWallAvailable          |= ((provider.GetFeatures() & ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL) != 0) && provider.IsOfferAvailable();
                }
            }

            switch (type)
            {
                case ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY:
                    return isWallAvailable || isOfferVideoAvailable;

                case ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL:
                    return isWallAvailable;

                case ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO:
                    return isOfferVideoAvailable;

                default:
                    ValbezoDebug.LogError("[Ads] IsRewardedAdsAvailable should not be here! - wrong type: " + type.ToString());
                    return false;
            }
        }

        /// <summary>
        /// True if any provider's feature mask shares a bit with type. Availability is not checked,
        /// so this tells whether the feature exists at all, not whether it can be shown now.
        /// </summary>
        public bool HasFeature(ERewardedAdsType type)
        {
            bool hasFeature = false;
            if (_offerProviders != null)
            {
                foreach (IAdsOfferProvider provider in _offerProviders)
                {
                    hasFeature |= ((provider.GetFeatures() & type) != 0);
                }
            }
            return hasFeature;
        }

        /// <summary>
        /// Picks up to two types. ANY tries video first, then wall. A specific type tries itself
        /// first and tries the other type second only when autoFallbackOnOtherType is set. The busy
        /// flag is cleared in each final branch of the nested callbacks, so it stays set across
        /// both attempts.
        /// </summary>
        public void ShowRewardedAds(ERewardedAdsType type, bool autoFallbackOnOtherType, Action<bool> completionAction)
        {
            if (_offerProviders != null && _offerProviders.Count > 0)
            {
                if (_isAlreadyShowingOffer == true)
                {
                    ValbezoDebug.LogError("[Ads] We are already showing an offer provider! Skipping.");
                    if (completionAction != null)
                    {
                        completionAction(false);
                    }
                }
                else
                {
                    _isAlreadyShowingOffer = true;

                    // Zero means "no choice". For an unknown type firstChoice stays 0:
                    // CallProviderShowReward then finds no provider, because mask & 0 is always 0,
                    // and reports false; secondChoice is also 0, so the request ends with false.
                    ERewardedAdsType firstChoice = (ERewardedAdsType)0;
                    ERewardedAdsType secondChoice = (ERewardedAdsType)0;

                    switch (type)
                    {
                        case ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY:
                            firstChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO;
                            secondChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
                            break;

                        case ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL:
                            firstChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
                            if(autoFallbackOnOtherType)
                            {
                                secondChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO;
                            }
                            break;

                        case ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO:
                            firstChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO;
                            if(autoFallbackOnOtherType)
                            {
                                secondChoice = ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
                            }
                            break;

                        default:
                            break;
                    }

                    CallProviderShowReward(firstChoice, delegate (bool result)
                    {
                        ValbezoDebug.Log("[Ads] First choice was " + firstChoice.ToString() + " and it " + (result ? "succeed" : "failed"));
                        if (result)
                        {
                            _isAlreadyShowingOffer = false;
                            if (completionAction != null)
                            {
                                completionAction(true);
                            }
                        }
                        else if (secondChoice != 0)
                        {
                            // The second type is tried only after the first attempt has reported
                            // failure, so the two attempts run one after the other.
                            CallProviderShowReward(secondChoice, delegate(bool res)
                            {
                                ValbezoDebug.Log("[Ads] Second choice was " + secondChoice.ToString() + " and it " + (res ? "succeed" : "failed"));
                                _isAlreadyShowingOffer = false;
                                if (completionAction != null)
                                {
                                    completionAction(res);
                                }
                            });
                        }
                        else
                        {
                            ValbezoDebug.Log("[Ads] No second choice");
                            _isAlreadyShowingOffer = false;
                            if (completionAction != null)
                            {
                                completionAction(false);
                            }
                        }
                    });
                }
            }
            else
            {
                ValbezoDebug.LogWarning("[Ads] Could not find any offer provider.");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }

        /// <summary>
        /// Same guard and busy-flag pattern as CacheInterstitial, but the rotation skips providers
        /// that lack the type's feature bit.
        /// </summary>
        public void CacheOffer(ERewardedAdsType type, Action<bool> completionAction)
        {
            if (_offerProviders != null && _offerProviders.Count > 0)
            {
                if (_isAlreadyCachingOffer == true)
                {
                    ValbezoDebug.LogError("[Ads] We are already caching offer providers! Skipping.");
                    if (completionAction != null)
                    {
                        completionAction(false);
                    }
                }
                else
                {
                    _isAlreadyCachingOffer = true;
                    CacheOfferPrivate(type, delegate(bool res) { _isAlreadyCachingOffer = false; if (completionAction != null) { completionAction(res); }; });
                }
            }
            else
            {
                ValbezoDebug.LogWarning("[Ads] Could not find any offer provider");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }
#endregion

#region BrandBoost offertwall
        /// <summary>
        /// When BrandBoost is absent, completionActionOnOfferEnded is never called, so callers must
        /// not wait on it in that case.
        /// </summary>
        public void ShowBrandBoostOffer(Action<string> completionActionOnOfferEnded)
        {
            if(_brandBoost != null)
            {
                _brandBoost.ShowAndCheckOffer(completionActionOnOfferEnded);
            }
            else
            {
                ValbezoDebug.LogWarning("[Ads] Brandboost is null! ");
            }
        }

        public bool IsBrandBoostOfferAvailable()
        {
            return _brandBoost != null ? _brandBoost.IsOfferAvailable() : false;
        }
#endregion

#region Coins check
        /// <summary>
        /// Opens a coin session, which SpendRewardCoins closes. A check is refused only while a pass
        /// is still running; a session left unspent (a failed save, no coins) is replaced by the next
        /// check. A null completion returns before any flag is set.
        /// </summary>
        public void CheckRewardedCoinsOnAds(ERewardedAdsType type, Action<List<OfferData>> completionAction)
        {
            if (completionAction == null)
            {
                ValbezoDebug.LogError("[Ads] Calling CheckRewardedCoinsOnAds without completionAction has no interest ");
                return;
            }

            if (_isCheckCoinsPassRunning)
            {
                ValbezoDebug.LogError("[Ads] We are already checking coins! Skipping.");
                // The busy path returns a new empty list, not the shared accumulator.
                completionAction(new List<OfferData>());
            }
            else
            {
                _isAlreadyCheckingCoinsOnAds = true;

                if(_offerProviders != null && _offerProviders.Count > 0)
                { 
                    _isCheckCoinsPassRunning = true;
                    CheckRewardedCoinsOnAdsPrivate(type, delegate(List<OfferData> res) { _isCheckCoinsPassRunning = false; completionAction(res); });
                }
                else
                {
                    ValbezoDebug.Log("[Ads] CheckRewardedCoinsOnAds. No offer provider defined, ignoring coins check.");
                    completionAction(new List<OfferData>());
                }
            }
        }

        /// <summary>
        /// Closes the session opened by CheckRewardedCoinsOnAds; if no session is open, it only
        /// logs and spends nothing. Each entry is handed back to the provider that reported it,
        /// with that entry's Context and Amount.
        /// </summary>
        public void SpendRewardCoins(List<OfferData> list)
        {
            if (_isAlreadyCheckingCoinsOnAds)
            {
                _isAlreadyCheckingCoinsOnAds = false;

                if (list != null && list.Count > 0)
                {
                    foreach (OfferData data in list)
                    {
                        // An entry without a provider is logged and skipped, and the remaining
                        // entries are still spent.
                        if (data.Provider != null)
                        {
                            data.Provider.SpendCoins(data.Context, data.Amount);
                        }
                        else
                        {
                            ValbezoDebug.LogError("[Ads] Some coins without a provider associated with");
                        }
                    }
                }
            }
            else
            {
                ValbezoDebug.LogError("[Ads] We were not checking rewarded coins - calling SpendRewardCoins aborted");
            }
        }
#endregion
#endregion


#region Internal
        #region Interstitials
        /// <summary>
        /// Works as a recursive rotation. It advances the index, asks that provider to cache, and
        /// on success records it as the new start; on failure it moves on until the index equals
        /// the start again. Example with 3 providers, current 0 and start 0: it tries 1, then 2,
        /// then 0, and stops with false at 0. If 2 had succeeded, start becomes 2 and the next call
        /// tries 0, 1, 2.
        /// </summary>
        void CacheInterstitialPrivate(string sLocation, Action<bool> completionAction)
        {
            _currentCacheInterstitialIndice = (_currentCacheInterstitialIndice + 1) % _interstitialProviders.Count;
            ValbezoDebug.Log("[Ads] Trying to cache provider " + _interstitialProviders[_currentCacheInterstitialIndice].ToString() + "(" + _currentCacheInterstitialIndice + ")");
            _interstitialProviders[_currentCacheInterstitialIndice].CacheInterstitial(sLocation, delegate(bool result)
                {
                    if (result == true)
                    {
                        _startCacheInterstitialIndice = _currentCacheInterstitialIndice;
                        if (completionAction != null)
                        {
                            completionAction(true);
                        }
                    }
                    else if (_currentCacheInterstitialIndice == _startCacheInterstitialIndice)
                    {
                        ValbezoDebug.LogWarning("[Ads] Could not cache anyone");
                        if (completionAction != null)
                        {
                            completionAction(false);
                        }
                    }
                    else
                    {
                        CacheInterstitialPrivate(sLocation, completionAction);
                    }
                });
        }

        /// <summary>
        /// Runs a synchronous search that visits providers from the current index and stops at the
        /// first eligible one or after one full lap. Only the chosen provider's show is
        /// asynchronous, and its callback reports the result.
        /// </summary>
        void ShowInterstitialPrivate(string sLocation, Action<bool> completionAction)
        {
            bool bFoundProvider = false;

            do
            {
                // With the cached-only flag off, the first provider visited is always chosen, so
                // the loop runs exactly once.
                if (_bDoNotDisplayedAdIfNotCached == false)
                {
                    ValbezoDebug.Log("[Ads] ShowInterstitial provider FOUND: " + _interstitialProviders[_currentShowInterstitialIndice].ToString() + "(" + _currentShowInterstitialIndice + ")");
                    bFoundProvider = true;
                }
                else if (_interstitialProviders[_currentShowInterstitialIndice].IsInterstitialCached(sLocation))
                {
                    ValbezoDebug.Log("[Ads] ShowInterstitial provider READY: " + _interstitialProviders[_currentShowInterstitialIndice].ToString() + "(" + _currentShowInterstitialIndice + ")");
                    bFoundProvider = true;
                }

                if (bFoundProvider)
                {
                    int shownInterstitialIndice = _currentShowInterstitialIndice;
                    _interstitialProviders[_currentShowInterstitialIndice].ShowInterstitial(sLocation, delegate(bool result)
                    {
                        if (completionAction != null)
                        {
                            completionAction(result);
                        }

                        // Auto-cache runs only after a successful show, and only after
                        // completionAction has already been called.
                        if (result && _bAutoCache)
                        {
                            ValbezoDebug.Log("[Ads] ShowInterstitial - auto caching for next time");
                            _interstitialProviders[shownInterstitialIndice].CacheInterstitial(sLocation, delegate (bool res) { });
                        }
                    });
                }
                else
                {
                    ValbezoDebug.LogWarning("[Ads] ShowInterstitial provider NOT CACHED: " + _interstitialProviders[_currentShowInterstitialIndice].ToString() + "(" + _currentShowInterstitialIndice + ")");
                }

                // Advanced after every provider visited, including the chosen one, so the next
                // show begins with the following provider.
                _currentShowInterstitialIndice = (_currentShowInterstitialIndice + 1) % _interstitialProviders.Count;
            }
            while (bFoundProvider == false && _currentShowInterstitialIndice != _startShowInterstitialIndice);

            // Example with 3 providers, cache required, current and start both 1, and only 0
            // cached: it checks 1 and 2, then shows 0; current becomes 1, and start is set to 1
            // for the next lap.
            _startShowInterstitialIndice = _currentShowInterstitialIndice;

            // When no provider was eligible, no show started, so false is reported here instead of
            // by a provider.
            if (!bFoundProvider)
            {
                ValbezoDebug.LogWarning("[Ads] Could not find any provider ready for showInterstitial");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }
        #endregion

        #region Offerwall
        /// <summary>
        /// Lets ShowOfferwall and ShowOffer be called through one variable once the switch below
        /// has picked one of them.
        /// </summary>
        delegate void ShowRewardDelegate(System.Action<bool> result);

        /// <summary>
        /// Runs the same lap search as ShowInterstitialPrivate over the offer providers, and a
        /// provider must have the type's feature bit and an available offer. ANY is refused at once
        /// because the switch below maps only wall and video to a show method.
        /// </summary>
        void CallProviderShowReward(ERewardedAdsType type, Action<bool> completionAction)
        {
            if (type == ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY)
            {
                ValbezoDebug.LogError("[Ads] You must not call ShowOffer with type = " + type.ToString());
                if (completionAction != null)
                {
                    completionAction(false);
                }
                return;
            }

            bool providerFound = false;
            do
            {
                bool hasFeature = ((_offerProviders[_currentShowOfferIndice].GetFeatures() & type) != 0);

                if (hasFeature && _offerProviders[_currentShowOfferIndice].IsOfferAvailable())
                {
                    providerFound = true;

                    ShowRewardDelegate showAction = null;
                    switch (type)
                    {
                        case ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL:
                            showAction = _offerProviders[_currentShowOfferIndice].ShowOfferwall;
                            break;

                        case ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO:
                            showAction = _offerProviders[_currentShowOfferIndice].ShowOffer;
                            break;
                    }

                    ValbezoDebug.Log("[Ads] Found a ShowOffer provider=" + _offerProviders[_currentShowOfferIndice].ToString() + "(" + _currentShowOfferIndice + ") for type=" + type.ToString());

                    // With auto-cache on, a successful show first recaches through the public
                    // CacheOffer and reports result only after that finishes. The cache outcome is
                    // ignored, and if a cache is already running CacheOffer answers false at once,
                    // so the completion still runs.
                    showAction(delegate (bool result)
                    {
                        if (result && _bAutoCache)
                        {
                            CacheOffer(type, delegate (bool res) {
                                if (completionAction != null)
                                {
                                    completionAction(result);
                                }
                            });
                        }
                        else if (completionAction != null)
                        {
                            completionAction(result);
                        }
                    });

                }
                    
                _currentShowOfferIndice = (_currentShowOfferIndice + 1) % _offerProviders.Count;
            }
            while (providerFound == false && _currentShowOfferIndice != _startShowOfferIndice);

            // Same lap bookkeeping as in ShowInterstitialPrivate: the next search starts after the
            // provider just visited and stops after one full lap.
            _startShowOfferIndice = _currentShowOfferIndice;

            if (!providerFound)
            {
                ValbezoDebug.LogWarning("[Ads] ShowOfferwall: No offer provider had offers available");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
        }

        /// <summary>
        /// Works like CacheInterstitialPrivate, except that providers lacking the type bit are
        /// skipped without being called. Skipped providers still count toward the lap, so if no
        /// provider has the bit the call ends with false after one pass.
        /// </summary>
        void CacheOfferPrivate(ERewardedAdsType type, Action<bool> completionAction)
        {
            _currentCacheOfferIndice = (_currentCacheOfferIndice + 1) % _offerProviders.Count;

            bool hasFeature = ((_offerProviders[_currentCacheOfferIndice].GetFeatures() & type) != 0);

            if (hasFeature)
            { 
                ValbezoDebug.Log("[Ads] Trying to cache provider " + _offerProviders[_currentCacheOfferIndice].ToString() + "(" + _currentCacheOfferIndice + ")");
                _offerProviders[_currentCacheOfferIndice].CacheOffer(delegate(bool result)
                    {
                        if (result == true)
                        {
                            _startCacheOfferIndice = _currentCacheOfferIndice;
                            if (completionAction != null)
                            {
                                completionAction(true);
                            }
                        }
                        else if (_currentCacheOfferIndice == _startCacheOfferIndice)
                        {
                            ValbezoDebug.LogWarning("[Ads] Could not cache anyone");
                            if (completionAction != null)
                            {
                                completionAction(false);
                            }
                        }
                        else
                        {
                            CacheOfferPrivate(type, completionAction);
                        }
                    });
            }
            else if (_currentCacheOfferIndice == _startCacheOfferIndice)
            {
                ValbezoDebug.LogWarning("[Ads] Could not cache anyone");
                if (completionAction != null)
                {
                    completionAction(false);
                }
            }
            else
            {
                CacheOfferPrivate(type, completionAction);
            }
        }
        #endregion

        #region Coins checker
        /// <summary>
        /// Visits every offer provider once in index order and skips those lacking the type bit.
        /// Each provider with the bit is asked through CheckOfferwallCoins, and the recursion
        /// continues inside its callback, so the providers are asked one at a time. Example with 3
        /// providers: it visits 1, 2, then 0 and finishes.
        /// </summary>
        void CheckRewardedCoinsOnAdsPrivate(ERewardedAdsType type, Action<List<OfferData>> completionAction)
        { 
            _currentCheckCoinsIndice = (_currentCheckCoinsIndice + 1) % _offerProviders.Count;

            bool hasFeature = ((_offerProviders[_currentCheckCoinsIndice].GetFeatures() & type) != 0);

            if (hasFeature == false)
            { 
                // Reaching index 0 means the lap is complete, whether or not provider 0 has the
                // bit.
                if(_currentCheckCoinsIndice == 0)
                {
                    ValbezoDebug.Log("[Ads] CheckRewardedCoinsOnAds: loop ended" + ((completionAction != null) ? ", will call the completionAction" : ", but no listener to call!"));

                    if (completionAction != null)
                    {
                        completionAction(serverCoinsAvailableForPlayerList);
                        serverCoinsAvailableForPlayerList.Clear();
                    }
                }
                else
                {
                    // The provider offers does not offer any interest skip it - and continue the loop
                    CheckRewardedCoinsOnAdsPrivate(type, completionAction);
                }
            }
            else
            { 
                _offerProviders[_currentCheckCoinsIndice].CheckOfferwallCoins(delegate(OfferData result)
                    {
                        ValbezoDebug.Log("[Ads] CheckRewardedCoinsOnAds: provider " + _offerProviders[_currentCheckCoinsIndice].ToString() + "(" + _currentCheckCoinsIndice + ") sent " + result.Amount.ToString() + " coins.");

                        // Results with an amount of 0, including error results, are not added to
                        // the list.
                        if(result.Amount != 0)
                        {
                            serverCoinsAvailableForPlayerList.Add(result);
                        }

                        if (_currentCheckCoinsIndice == 0)
                        {
                            ValbezoDebug.Log("[Ads] CheckRewardedCoinsOnAds: loop ended" + ((completionAction != null) ? ", will call the completionAction" : ", but no listener to call!"));

                            if (completionAction != null)
                            {
                                completionAction(serverCoinsAvailableForPlayerList);
                                serverCoinsAvailableForPlayerList.Clear();
                            }
                        }
                        else
                        {
                            CheckRewardedCoinsOnAdsPrivate(type, completionAction);
                        }
                    });
            }
        }
        #endregion

#endregion
    }

    // Class allowing to return an amount of coins plus the related provider - specifying the identity of an offer
    public struct OfferData
    {
        /// <summary>
        /// Fields are set only here and exposed through read-only properties. SpendRewardCoins
        /// passes Context and Amount back to Provider, so Context identifies the offer to that
        /// provider.
        /// </summary>
        public OfferData(int inAmount, string inErrorString, IAdsOfferProvider inProvider, string inContext)
        {
            amount = inAmount;
            errorString = inErrorString;
            provider = inProvider;
            context = inContext;
        }

        public int Amount { get { return amount; } }
        public string ErrorString { get { return errorString; } }
        public IAdsOfferProvider Provider { get { return provider; } }
        public string Context { get { return context; } }

        #region members
        int amount;
        string errorString;
        IAdsOfferProvider provider;
        string context;
        #endregion
    }

}
