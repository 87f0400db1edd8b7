/*
 * Offers the ad offer wall. The button is destroyed on start when ads are off or no rewarded ad is
 * available. A click shows the wall; on success it checks the wall coins, grants one refill-life
 * item per coin, saves and spends the coins.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class OfferwallButton : MonoBehaviour
{
	
	[SerializeField]
	GameObject _offerButton;

	void Start()
	{
		if(_offerButton != null)
		{
			// This is checked only once, in Start. The button is destroyed rather than hidden, so
			// it cannot come back.
			if(!Ads.IsEnable || !Ads.Instance.IsRewardedAdsAvailable(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY))
			{
				Destroy(_offerButton);
			}
		}
	}

	void OnClickFree()
	{
        HighLevelGameFlow.AnalyticsAdsDisplayOfferWall();
        Ads.Instance.ShowRewardedAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL, true, CallbackToCheckCoins);
    }

    void CallbackToCheckCoins(bool result)
    {
        if(result)
        {
            Ads.Instance.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL, CallbackToSaveCoins);
        }
    }

    public static void CallbackToSaveCoins(List<OfferData> list)
    {
		foreach(OfferData offerData in list)
		{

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
