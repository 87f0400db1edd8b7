/*
 * Gives the player a timed chance to continue a failed run by spending an owned continue item,
 * buying one, or watching a rewarded video. OnEnterStage picks which panel to show, or skips at
 * once when the freemium offer is unavailable. Update then runs the countdown and consumes an
 * owned continue as soon as one appears. Skip and Continue each set a flag that stops Update, then
 * call into the parent stage, which must be a CoumpoundInGameStageOceansRun.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class HUDContinueStage : MenuStage
{
	[SerializeField] private PurchaseDisplayer _displayer = null;
	[SerializeField] private float _timer = 5f;
	[SerializeField] private UISprite _filledSprite;
	[SerializeField] private GameObject _buyContainer = null;
	[SerializeField] private GameObject _watchAVideoContainer = null;
		
	/// <summary>
	/// Seconds elapsed in the countdown, compared with _timer for both the fill bar and the skip.
	/// </summary>
	private float _currentTimer;
	private bool _skipped = false;
	private bool _continued = false;
	/// <summary>
	/// True while a rewarded video plays, which pauses the countdown.
	/// </summary>
	private bool _bDisplayingVideo;

	protected override void OnEnterStage()
	{
		base.OnEnterStage();

		_currentTimer = 0.0f;
		_skipped = false;
		_continued = false;

		ShopEntry _entry = Shop.Instance.GetShopInApp("Continue");
		if (HighLevelGameFlow.IsFreemium && _entry != null && _displayer != null)
		{
			HighLevelGameFlow.AnalyticsInAppDisplayContinuePopup();

			foreach(AbstractShopDisplayer _shopDisplayer in GetComponentsInChildren<AbstractShopDisplayer>())
			{
				_shopDisplayer.SetShopEntry(_entry);
			}

			_displayer.Init(null, null, null, false);

			// The video is offered only once across continues, and only when a rewarded ad is
			// ready; otherwise the buy panel shows.
			bool _bTryWatchVideoBeforeBuy = !HighLevelGameFlow.WatchVideoHasBeenProposedToContinue && Ads.Instance.IsRewardedAdsAvailable(ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO);
			ValbezoDebug.Log("[Continue] Try watch video = " + _bTryWatchVideoBeforeBuy.ToString());

			_buyContainer.SetActive(!_bTryWatchVideoBeforeBuy);
			_watchAVideoContainer.SetActive(_bTryWatchVideoBeforeBuy);

			HighLevelGameFlow.WatchVideoHasBeenProposedToContinue = true;
		}
		else
		{
			Skip();
		}
	}

	private void Update()
	{
		// Nothing runs after a skip or continue, or while a purchase or video is in progress, so
		// the countdown freezes then.
		if (_skipped || _continued || _displayer.Purchasing || _bDisplayingVideo)
			return;

		GameItem _item = Shop.Instance.GetGameItem("ContinueItem");
		// One owned continue is used up and saved locally and on the server before resuming, so it
		// cannot be reused.
		if (_item != null && _item.IsOwned)
		{
			_item.Use();
			UserSettingsSystem.Instance.Save();
			DistantUserSettingsSystem.Instance.SaveOnServer((EUserSettingsResult res) => { });
			Continue();
		}
		
		_currentTimer += Time.deltaTime;

		if (_filledSprite != null)
			_filledSprite.fillAmount = 1.0f - Mathf.Min(1.0f, _currentTimer / _timer);

		if (_currentTimer >= _timer)
		{
			Skip();
		}
	}


	private void Skip()
	{
		_skipped = true;
		ValbezoDebug.LogWarning("[HUDContinueStage] Skip!");
		NGUITools.SetActive(gameObject, false);
		((CoumpoundInGameStageOceansRun)ParentStage).CheckGameOver();
	}

	private void Continue()
	{
		_continued = true;
		((CoumpoundInGameStageOceansRun)ParentStage).Continue();
	}


	public void WatchAVideoToContinue()
	{
		_bDisplayingVideo = true;
		Ads.Instance.ShowRewardedAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO, false, (bool _bSuccess) => {
			_bDisplayingVideo = false;
			if (_bSuccess)
			{
				Ads.Instance.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO, (List<OfferData> _offers) =>
				{
					if (_offers.Count > 0)
					{
						// Only the first offer with a positive amount is spent before the run
						// continues.
						int _offerIndex = _offers.FindIndex(x => x.Amount > 0);
						if (_offerIndex != -1)
						{
							List<OfferData> _offerSpent = new List<OfferData>(1);
							_offerSpent.Add(_offers[_offerIndex]);
							Ads.Instance.SpendRewardCoins(_offerSpent);
							Continue();
						}
					}
					else
					{
						_buyContainer.SetActive(true);
						_watchAVideoContainer.SetActive(false);
					}
				});
			}
			else
			{
				// When the video does not succeed, the buy panel appears with its button enabled
				// and the countdown starts over from zero.
				_buyContainer.SetActive(true);
				_buyContainer.GetComponentInChildren<UIButton>().isEnabled = true;
				_watchAVideoContainer.SetActive(false);
				_currentTimer = 0.0f;
			}
		});
	}
}
