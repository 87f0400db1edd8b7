/*
 * Refreshes the lives HUD every frame from HighLevelGameFlow's life info: the countdown to the
 * next life, the life count, the buy button, a promo marker and a free-lives button backed by
 * rewarded ads. Free lives come through a chain of calls. An offer video is shown; on success the
 * rewarded coins are checked, one refill-life item is granted per coin, settings are saved and the
 * coins are spent.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;


public class LivesDisplayer : MonoBehaviour 
{
	[SerializeField]
	UILabel _nextLifeTimeDisplayer;

	[SerializeField]
	BuyPopup _buyMoreLivesPopup;

	[SerializeField]
	UIButton _buyMoreLivesbutton;

	[SerializeField]
	UIButton _freeLivesbutton;

    [SerializeField]
	public UILabel _lifeCounter;

    [SerializeField]
    UISprite _promoSprite;

    /// <summary>
    /// Caches ad availability and refreshes it at most once per _rewardedAdsCheckDelay seconds.
    /// Starting from MinValue makes the first check run at once.
    /// </summary>
    bool _rewardedAdsAvailable;
    [SerializeField]
    int _rewardedAdsCheckDelay = 15;
    System.DateTime _rewardedAdsLastCheck = System.DateTime.MinValue;

    void UpdateRewardedAdsAvailability()
    {
        if ((System.DateTime.Now - _rewardedAdsLastCheck).TotalSeconds > _rewardedAdsCheckDelay)
        {
            _rewardedAdsLastCheck = System.DateTime.Now;
            _rewardedAdsAvailable = Ads.Instance.IsRewardedAdsAvailable(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY);
        }        
    }

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the promo marker follows live-variable
        // updates for the whole life of the object.
        Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated += OnPromoUpdated; 
    }

    void OnDestroy()
    {
        Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated -= OnPromoUpdated;
    }

    void OnPromoUpdated()
    {
        DisplayPromo();
    }

    void DisplayPromo()
    {
        // The promo marker shows only while the live variable "Promo.RefillLives" exists. Its
        // value is never read.
        if (Valbezo.LiveVariablesSystem.Instance.LiveVariables.IsVariableExist("Promo.RefillLives"))
        {
            NGUITools.SetActive(_promoSprite.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(_promoSprite.gameObject, false);
        }
    }

	void Update()
	{
		HighLevelGameFlow.LifeInfo currentLivesInfo = HighLevelGameFlow.GetCurrentLivesInfo();

		if(currentLivesInfo.infiniteNumberOfLives)
		{
			// With infinite lives the whole displayer is deactivated, which also stops further
			// Update calls.
			NGUITools.SetActive(gameObject, false);
			return;
		}

		if(_nextLifeTimeDisplayer != null)
		{
            if (currentLivesInfo.numberOfSecondsBeforeNextLife > 0)
            {
                // Formats the seconds as minutes and seconds, so 125 becomes "02 : 05". Zero or
                // less shows "--".
                _nextLifeTimeDisplayer.text = (currentLivesInfo.numberOfSecondsBeforeNextLife / 60).ToString("00") + " : " + (currentLivesInfo.numberOfSecondsBeforeNextLife % 60).ToString("00");
            }
            else
            {
                _nextLifeTimeDisplayer.text = "--";
            }      
        }

		bool buyMoreLivesisUSable = (!currentLivesInfo.infiniteNumberOfLives && currentLivesInfo.numberOfLives < currentLivesInfo.maxNumberOfLives);

		if(_buyMoreLivesbutton != null)
		{
            _buyMoreLivesbutton.isEnabled = buyMoreLivesisUSable;
		}

        // Update sets the promo marker every frame, so the marker can only show while lives are
        // below the maximum.
        if(buyMoreLivesisUSable)
        {
            DisplayPromo();
        }
        else
        {
            NGUITools.SetActive(_promoSprite.gameObject, false);
        }

        if (_freeLivesbutton != null)
		{
			UpdateRewardedAdsAvailability();
            // The free-lives button needs both room for more lives and an available rewarded ad.
            NGUITools.SetActive(_freeLivesbutton.gameObject, buyMoreLivesisUSable && _rewardedAdsAvailable);
		}


		if(_lifeCounter != null)
		{
			_lifeCounter.text = currentLivesInfo.infiniteNumberOfLives ? "--" : currentLivesInfo.numberOfLives.ToString();
		}

	}

	void OnClickBuy()
	{
		if(_buyMoreLivesPopup == null)
		{
			ValbezoDebug.LogError("[LivesDisplayer] No buy more lives Popup!");
			return;
		}

        NotificationsManager.AskForPopup(_buyMoreLivesPopup, new object[] { "RefillLives" });
        HighLevelGameFlow.AnalyticsInAppDisplayLifePopup();
    }

    void OnClickFree()
    {
        HighLevelGameFlow.AnalyticsAdsDisplayOfferWall();
        Ads.Instance.ShowRewardedAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO, true, CallbackToCheckCoins);
    }

    void CallbackToCheckCoins(bool result)
    {
        if (result)
        {
            Ads.Instance.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY, CallbackToSaveCoins);
        }     
    }

    public static void CallbackToSaveCoins(List< OfferData> list)
	{
		foreach(OfferData offerData in list)
		{
			
			// Each offer with a positive amount grants that many refill-life items. Its error
			// string is logged separately, so one offer can do both.
			if(offerData.Amount > 0)
			{
				Valbezo.GameItem item = Shop.Instance.GetGameItem("RefillOneLifeItem");
				item.Give(offerData.Amount);
                HighLevelGameFlow.AnalyticsAdsSucceedOfferWall();
            }
			if(offerData.ErrorString.Length > 0)
			{
				ValbezoDebug.LogError("AdsOfferwall: error = "+offerData.ErrorString);
			}
        }

        // Force saving
        EUserSettingsResult result = UserSettingsSystem.Instance.Save();

        // Spend coins only if saving is sucessfull
        if(result == EUserSettingsResult.Success)
        {
            Ads.Instance.SpendRewardCoins(list);
        }
    }
}
