/*
 * Keeps the no-ads purchase button in step with ownership. On stage entry, and when the purchase
 * popup reports back, it turns ads off if the no-ads item is owned and hides the button when it
 * cannot or need not be bought.
 */
using UnityEngine;
using Valbezo;

public class NoAdsButton : MenuStageComponent
{
    [SerializeField]
    BuyPopup _noAdsBuyPopup;

    [SerializeField]
    GameObject _noAdsButton;

    void OnNoAdsClick()
    {
        if (_noAdsBuyPopup != null)
        {
            // The popup gets the offer name and a callback that ignores its result and simply runs
            // the check again.
            NotificationsManager.AskForPopup(_noAdsBuyPopup, new object[] { "NoAds", (System.Action<bool>)((b)=>HideIfNecessary()) });
        }
    }

    public override void OnEnterStage()
    {
        HideIfNecessary();
    }

    void HideIfNecessary()
    {
        // Owning the no-ads item turns ads off for good (and hides the banner).
        GameItem noAdsItem = Shop.Instance.GetGameItem("NoAdsItem");
        if(noAdsItem != null && noAdsItem.IsOwned && Ads.IsEnable)
        {
            Ads.Instance.DisableAds();
        }
        if(_noAdsButton != null)
        {
            IShopEntry shopEntry = Shop.Instance.GetShopInApp("NoAds");
            GameItem gameItem = Shop.Instance.GetGameItem("NoAdsItem");
            if(!Ads.IsEnable || shopEntry == null || !shopEntry.CanBeBought || gameItem == null || gameItem.IsOwned)
            {
                NGUITools.SetActive(_noAdsButton, false);
            }
        }
    }
}
