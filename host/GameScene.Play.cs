/*
 * The play screen ("PlayMenu", HUDPlayStage): the level list (a scroll view and grid that the stage
 * fills with clones of the level button template, one LevelSelectionButton a level, clicked by
 * their clone names "LevelButton(Clone)000"...), the gold stars count, the lives (LivesDisplayer
 * with its buy and free buttons), the offer wall, no-ads and shop buttons, and the popup templates
 * it asks for: the BuyPopup of the lives and no-ads in-apps, EpisodePopup (with the same BuyPopup
 * for the episode in-apps), CongratulationsPopup, the rate-this-app YesNoPopup and the friends'
 * help popups of the Facebook part.
 *
 * DebugConsolePlay (host only) joins the debug console once it exists and gives the scripts the
 * state the play screen reads: TutorialDone, BestScore L S, Lives N M (N lives, last used M minutes ago).
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;

public static partial class GameScene
{
	public const string PlayStageName = "PlayMenu";
	public static HUDPlayStage Play;

	/// <summary>The most friends' answers an episode asks for (episodesUnlockInfos).</summary>
	const int PlayFriendSlots = 5;

	static partial void BuildPlay(List<object> menus)
	{
		Play = Scene.Make<HUDPlayStage>(PlayStageName, UiRoot);
		GameObject stage = Play.gameObject;
		stage.AddComponent<UIPanel>();
		Transform t = Play.transform;

		Scene.Set(Play, "_labelStarsColledted", Widget<UILabel>("StarsCollectedLabel", t, 700f, 450f));
		BuildScrollList(Play, "Level", true, 320f, 400f, LevelButtonTemplate);

		BuyPopup buyPopup = BuyPopupTemplate("BuyPopup");
		Scene.Set(Play, "_buyMoreLivesPopup", buyPopup);
		Scene.Set(Play, "_episodePopup", EpisodePopupTemplate(buyPopup));
		Scene.Set(Play, "_congratulationPopup", CongratulationsPopupTemplate());
		Scene.Set(Play, "_rateThisAppPopup", YesNoPopupTemplate("RateThisAppPopup"));
		Scene.Set(Play, "_fbValidateSendHelp", FbValidateSendHelpPrefab);
		Scene.Set(Play, "_rewardFbPopup", FbHelpSentPrefab);

		BuildLives(t, buyPopup);
		Active<DebugConsolePlay>("DebugConsolePlay");

		GameObject offerwall = Scene.Object("Offerwall", t);
		OfferwallButton offerwallButton = offerwall.AddComponent<OfferwallButton>();
		Scene.Set(offerwallButton, "_offerButton", MessageButton("OfferwallButton", offerwall.transform, -700f, -450f, null, offerwall, "OnClickFree"));
		offerwall.SetActive(true);

		GameObject noAds = Scene.Object("NoAds", t);
		NoAdsButton noAdsButton = noAds.AddComponent<NoAdsButton>();
		Scene.Set(noAdsButton, "_noAdsBuyPopup", buyPopup);
		Scene.Set(noAdsButton, "_noAdsButton", MessageButton("NoAdsButton", noAds.transform, -350f, -450f, null, noAds, "OnNoAdsClick"));
		noAds.SetActive(true);

		// The shop button shows a badge while one of the shop's entries is in promotion.
		GameObject shop = MenuButton("PlayShopButton", t, 700f, -450f, "Menu_Shop", Play, ShopStageName);
		PromoButton shopPromo = shop.AddComponent<PromoButton>();
		Scene.Set(shopPromo, "_promoSpriteShop", Widget<UISprite>("ShopPromoSprite", shop.transform, 100f, 30f));

		MenuButton("PlayBackButton", t, -800f, 450f, "Menu_Back", Play, TitleStageName).AddComponent<BackNavigationButton>();

		menus.Add(PlayStageName);
		menus.Add(Play);
	}

	#region Level list
	/// <summary>
	/// The scroll view (with its panel) and grid a list stage fills (the play screen's levels, the
	/// shop's entries), both laid out one way in cells of the size given, and the item template that
	/// makeTemplate builds for the grid: set on the stage as _contentPrefab, _draggablePanel, _uiGrid.
	/// </summary>
	static UIGrid BuildScrollList(MonoBehaviour stage, string prefix, bool horizontal, float cellWidth, float cellHeight, System.Func<UIGrid, UIDragScrollView> makeTemplate)
	{
		GameObject scroll = Scene.Object(prefix + "ScrollView", stage.transform);
		scroll.AddComponent<UIPanel>();
		UIScrollView scrollView = scroll.AddComponent<UIScrollView>();
		scrollView.movement = horizontal ? UIScrollView.Movement.Horizontal : UIScrollView.Movement.Vertical;
		UIGrid grid = Scene.Object(prefix + "Grid", scroll.transform).AddComponent<UIGrid>();
		grid.arrangement = horizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;
		grid.cellWidth = cellWidth;
		grid.cellHeight = cellHeight;
		grid.gameObject.SetActive(true);
		scroll.SetActive(true);

		Scene.Set(stage, "_contentPrefab", makeTemplate(grid));
		Scene.Set(stage, "_draggablePanel", scrollView);
		Scene.Set(stage, "_uiGrid", grid);
		return grid;
	}

	/// <summary>
	/// One level: clicking it chooses the level (OnChoose); best score, stage title, stars, the 4
	/// puzzle pieces, and for the first level of a locked episode the stars and friends it needs and
	/// the promotion badge of its unlock in-app.
	/// </summary>
	static UIDragScrollView LevelButtonTemplate(UIGrid grid)
	{
		GameObject root = Scene.Object("LevelButton");
		root.AddComponent<BoxCollider>().size = new Vector3(grid.cellWidth, grid.cellHeight, 1f);
		UIDragScrollView drag = root.AddComponent<UIDragScrollView>();
		LevelSelectionButton button = root.AddComponent<LevelSelectionButton>();
		UIButtonMessage choose = root.AddComponent<UIButtonMessage>();
		choose.functionName = "OnChoose";
		Transform t = root.transform;

		Scene.Set(button, "_stageLabel", Label("StageLabel", t, 0f, 160f, null));
		Scene.Set(button, "_scoreLabel", Widget<UILabel>("ScoreLabel", t, 0f, -120f));
		Scene.Set(button, "_highScoreSprite", Widget<UISprite>("HighScoreSprite", t, -80f, -120f));

		GameObject stars = Scene.Object("Stars", t);
		Scene.Set(button, "_bronzeStarSprite", Widget<UISprite>("BronzeStar", stars.transform, -80f, 100f));
		Scene.Set(button, "_silverStarSprite", Widget<UISprite>("SilverStar", stars.transform, 0f, 100f));
		Scene.Set(button, "_goldStarSprite", Widget<UISprite>("GoldStar", stars.transform, 80f, 100f));
		stars.SetActive(true);
		Scene.Set(button, "_containerStars", stars);

		Scene.Set(button, "_PuzzleBackgroundSprite", Widget<UISprite>("PuzzleBackground", t, 0f, 0f));
		Scene.Set(button, "_PuzzleBackgroundLockedSprite", Widget<UISprite>("PuzzleBackgroundLocked", t, 0f, 0f));
		List<UISprite> pieces = new List<UISprite>();
		for (int i = 0; i < 4; ++i)
			pieces.Add(Widget<UISprite>("PuzzlePiece" + i, t, (i % 2) * 80f - 40f, 40f - (i / 2) * 80f));
		Scene.Set(button, "_puzzlePieces", pieces);

		GameObject friends = Scene.Object("FbFriends", t);
		List<UISprite> lockedFriends = new List<UISprite>();
		List<UISprite> unlockedFriends = new List<UISprite>();
		for (int i = 0; i < PlayFriendSlots; ++i)
		{
			lockedFriends.Add(Widget<UISprite>("FriendLocked" + i, friends.transform, i * 50f - 100f, -60f));
			unlockedFriends.Add(Widget<UISprite>("FriendUnlocked" + i, friends.transform, i * 50f - 100f, -60f));
		}
		friends.SetActive(true);
		Scene.Set(button, "_containerFBFriends", friends);
		Scene.Set(button, "_spriteLockedFriends", lockedFriends);
		Scene.Set(button, "_spriteUnLockedFriends", unlockedFriends);

		GameObject starsNeeded = Scene.Object("StarsNeeded", t);
		Scene.Set(button, "_labelStarsNeeded", Widget<UILabel>("StarsNeededLabel", starsNeeded.transform, 0f, -160f));
		starsNeeded.SetActive(true);
		Scene.Set(button, "_containerStarsNeeded", starsNeeded);

		GameObject play = Button("LevelPlayButton", t, 0f, -170f, null);
		UIButtonMessage playChoose = play.AddComponent<UIButtonMessage>();
		playChoose.target = root;
		playChoose.functionName = "OnChoose";
		Scene.Set(button, "_buttonPlay", play.GetComponent<UIButton>());

		// Shows the badge of the episode's unlock in-app (its name set by the button), not the shop's.
		GameObject promo = Scene.Object("LevelPromo", t);
		PromoButton promoButton = promo.AddComponent<PromoButton>();
		Scene.Set(promoButton, "_shopTag", string.Empty);
		Scene.Set(promoButton, "_promoSpriteShop", Widget<UISprite>("LevelPromoSprite", promo.transform, 120f, 180f));
		promo.SetActive(true);
		Scene.Set(button, "_promoButton", promoButton);
		return drag;
	}
	#endregion

	#region Lives
	/// <summary>The lives count, the time to the next life, and the buy and free buttons.</summary>
	static void BuildLives(Transform parent, BuyPopup buyPopup)
	{
		GameObject lives = Scene.Object("Lives", parent);
		LivesDisplayer displayer = lives.AddComponent<LivesDisplayer>();
		Transform t = lives.transform;
		Scene.Set(displayer, "_lifeCounter", Widget<UILabel>("LifeCounterLabel", t, -700f, 350f));
		Scene.Set(displayer, "_nextLifeTimeDisplayer", Widget<UILabel>("NextLifeTimeLabel", t, -600f, 350f));
		Scene.Set(displayer, "_buyMoreLivesbutton", MessageButton("BuyLivesButton", t, -450f, 350f, null, lives, "OnClickBuy").GetComponent<UIButton>());
		Scene.Set(displayer, "_freeLivesbutton", MessageButton("FreeLivesButton", t, -300f, 350f, null, lives, "OnClickFree").GetComponent<UIButton>());
		Scene.Set(displayer, "_promoSprite", Widget<UISprite>("LivesPromoSprite", t, -420f, 380f));
		Scene.Set(displayer, "_buyMoreLivesPopup", buyPopup);
		lives.SetActive(true);
	}
	#endregion

	#region Popups
	/// <summary>
	/// The purchase of one in-app (its name is the first argument): title, description and price of
	/// the entry, Buy (PurchaseDisplayer.OnBuy), Restore and Close (ExitPopup, which answers the caller).
	/// </summary>
	static BuyPopup BuyPopupTemplate(string name)
	{
		BuyPopup popup = PopupTemplate<BuyPopup>(name);
		GameObject root = popup.gameObject;
		Transform t = popup.transform;
		PurchaseDisplayer purchase = root.AddComponent<PurchaseDisplayer>();
		BuyItemInfoDisplayer info = root.AddComponent<BuyItemInfoDisplayer>();
		InAppPriceDisplayer price = root.AddComponent<InAppPriceDisplayer>();

		UILabelValbezo title = Label(name + "TitleLabel", t, 0f, 200f, null);
		UILabelValbezo desc = Label(name + "DescLabel", t, 0f, 100f, null);
		UILabel priceLabel = Widget<UILabel>(name + "PriceLabel", t, 0f, 0f);
		GameObject buy = MessageButton(name + "BuyButton", t, -200f, -150f, null, root, "OnBuy");
		buy.AddComponent<DefaultNavigationButton>();
		UILabelValbezo buyLabel = Label(name + "BuyButtonLabel", buy.transform, 0f, 0f, null);
		GameObject restore = MessageButton(name + "RestoreButton", t, 0f, -150f, null, root, "OnRestorePurchases");
		GameObject exit = MessageButton(name + "CloseButton", t, 200f, -150f, "Menu_Back", root, "ExitPopup");
		GameObject processing = Widget<UISprite>(name + "ProcessingSprite", t, 0f, -50f).gameObject;

		Scene.Set(info, "_title", title);
		Scene.Set(info, "_desc", desc);
		Scene.Set(info, "_buttonLabel", buyLabel);
		Scene.Set(info, "_buttonBuy", buy);
		Scene.Set(price, "_labelPrice", priceLabel);
		Scene.Set(purchase, "_titleLabel", title);
		Scene.Set(purchase, "_descLabel", desc);
		Scene.Set(purchase, "_buttonLabel", buyLabel);
		Scene.Set(purchase, "_priceLabel", priceLabel);
		Scene.Set(purchase, "_buyButton", buy);
		Scene.Set(purchase, "_restoreButton", restore);
		Scene.Set(purchase, "_exitButton", exit);
		Scene.Set(purchase, "_statusLabel", Label(name + "StatusLabel", t, 0f, -50f, null));
		Scene.Set(purchase, "_purchasingLabel", Label(name + "PurchasingLabel", t, 0f, -80f, null));
		Scene.Set(purchase, "_processingPurchase", processing);
		return popup;
	}

	/// <summary>
	/// A locked episode: its title, the gold stars it needs and has, the purchase of its unlock
	/// in-app (price and promotion), and the friends' help (asking, the answers received).
	/// </summary>
	static EpisodePopup EpisodePopupTemplate(BuyPopup buyPopup)
	{
		EpisodePopup popup = PopupTemplate<EpisodePopup>("EpisodePopup");
		GameObject root = popup.gameObject;
		Transform t = popup.transform;
		Scene.Set(popup, "_episodeTitle", Label("EpisodeTitleLabel", t, 0f, 350f, null));
		Scene.Set(popup, "_screenshotSprite", Widget<UISprite>("EpisodeScreenshot", t, -500f, 150f));
		Scene.Set(popup, "_episodeScreenshotName", new List<string> { "Episode2Screenshot", "Episode3Screenshot", "Episode4Screenshot", "Episode5Screenshot" });
		Scene.Set(popup, "_scoreCollectStarsLabel", Label("EpisodeStarsLabel", t, 0f, 250f, null));
		Scene.Set(popup, "_scoreCollectedStars", Widget<UILabel>("EpisodeStarsCount", t, 0f, 200f));

		GameObject purchase = Scene.Object("EpisodePurchase", t);
		MessageButton("EpisodePurchaseButton", purchase.transform, 300f, 100f, "Shop_BuyInApp", root, "OnPurchase");
		InAppPriceDisplayer price = Scene.Object("EpisodePrice", purchase.transform).AddComponent<InAppPriceDisplayer>();
		Scene.Set(price, "_labelPrice", Widget<UILabel>("EpisodePriceLabel", price.transform, 300f, 40f));
		price.gameObject.SetActive(true);
		PromoInfoDisplayer promo = Scene.Object("EpisodePromo", purchase.transform).AddComponent<PromoInfoDisplayer>();
		Scene.Set(promo, "_promoLabel", Label("EpisodePromoLabel", promo.transform, 300f, 160f, null));
		Scene.Set(promo, "_promoSprite", Widget<UISprite>("EpisodePromoSprite", promo.transform, 380f, 160f));
		promo.gameObject.SetActive(true);
		purchase.SetActive(true);
		Scene.Set(popup, "_purchaseGameObject", purchase);
		Scene.Set(popup, "_inAppPriceDisplayer", price);
		Scene.Set(popup, "_promoInfoDisplayer", promo);
		Scene.Set(popup, "_buyPopup", buyPopup);

		GameObject facebook = Scene.Object("EpisodeFacebook", t);
		Scene.Set(popup, "_CollectFbAnswerLabel", Label("EpisodeFbAnswerLabel", facebook.transform, 0f, 0f, null));
		Scene.Set(popup, "_CollectFbAnswerCounter", Widget<UILabel>("EpisodeFbAnswerCounter", facebook.transform, 0f, -40f));
		MessageButton("EpisodeFacebookButton", facebook.transform, 0f, -300f, null, root, "OnFacebook");
		facebook.SetActive(true);
		Scene.Set(popup, "_facebookGameObject", facebook);
		foreach (GameObject slot in FbFriendSlots(popup, PlayFriendSlots, -150f))
			slot.transform.parent = facebook.transform;

		MessageButton("EpisodeCloseButton", t, 600f, 350f, "Menu_Back", root, "OnBackActionCalled");
		return popup;
	}

	/// <summary>An episode just unlocked, by friends, gold stars or purchase; Play starts its first level.</summary>
	static CongratulationsPopup CongratulationsPopupTemplate()
	{
		CongratulationsPopup popup = PopupTemplate<CongratulationsPopup>("CongratulationsPopup");
		GameObject root = popup.gameObject;
		Transform t = popup.transform;

		GameObject facebook = Scene.Object("CongratulationsFacebook", t);
		Scene.Set(popup, "_CollectFbAnswerLabel", Widget<UILabel>("CongratulationsFbLabel", facebook.transform, 0f, 250f));
		MessageButton("CongratulationsFacebookButton", facebook.transform, 0f, -150f, null, root, "OnFacebook");
		facebook.SetActive(true);
		foreach (GameObject slot in FbFriendSlots(popup, PlayFriendSlots, 50f))
			slot.transform.parent = facebook.transform;

		GameObject stars = Scene.Object("CongratulationsStars", t);
		Scene.Set(popup, "_scoreCollectStarsUnlockLabel", Label("CongratulationsStarsLabel", stars.transform, 0f, 250f, null));
		stars.SetActive(true);

		GameObject inApp = Scene.Object("CongratulationsInApp", t);
		Scene.Set(popup, "_InAppUnlockLabel", Widget<UILabel>("CongratulationsInAppLabel", inApp.transform, 0f, 250f));
		inApp.SetActive(true);

		Scene.Set(popup, "_FbContainer", facebook);
		Scene.Set(popup, "_StarsContainers", stars);
		Scene.Set(popup, "_IAPContainer", inApp);
		MessageButton("CongratulationsPlayButton", t, -150f, -300f, "Menu_Play", root, "PlayLevelDirectly").AddComponent<DefaultNavigationButton>();
		MessageButton("CongratulationsCloseButton", t, 150f, -300f, "Menu_Back", root, "OnBackActionCalled");
		return popup;
	}
	#endregion
}

/// <summary>
/// Host debug console module: the play screen's state for scripts, set as the game sets it. It
/// moves under the debug console once the console exists.
/// </summary>
public class DebugConsolePlay : HostConsoleModule
{
	public override string NameAsCategory { get { return "Play"; } }

	/// <summary>TutorialDone: the three lessons marked finished, as the tutorial's end does.</summary>
	public void TutorialDone(object[] args)
	{
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
	}

	/// <summary>BestScore L S: a run of level L ended with score S.</summary>
	public void BestScore(object[] args)
	{
		HighLevelGameFlow.SetBestScoreIfActuallyBetter(System.Convert.ToInt32(args[0]), System.Convert.ToInt32(args[1]));
	}

	/// <summary>Lives N M: N lives left, the last one used M minutes ago (time passing for the regain).</summary>
	public void Lives(object[] args)
	{
		Shop.Instance.GetGameItem("RefillOneLifeItem").OwnedCount = System.Convert.ToInt32(args[0]);
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", System.DateTime.UtcNow.AddMinutes(-System.Convert.ToDouble(args[1])).ToBinary());
	}
}
