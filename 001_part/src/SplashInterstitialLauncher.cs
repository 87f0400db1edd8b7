/*
 * Shows an interstitial ad only on the first entry into this menu stage, and only if the NoAdsItem
 * exists in the shop and is not owned. Later entries never show one.
 */
using UnityEngine;
using Valbezo;

public class SplashInterstitialLauncher : MenuStageComponent
{
    private bool _firstEnterStage = true;

    public override void OnEnterStage()
    {
        GameItem noAdsGameItem = Shop.Instance.GetGameItem("NoAdsItem");

        if (_firstEnterStage && noAdsGameItem != null && !noAdsGameItem.IsOwned)
        {
            Ads.Instance.ShowInterstitial(string.Empty, HighLevelGameFlow.AnalyticsAdsDisplayInterstitial);
        }

        _firstEnterStage = false;
    }
}
