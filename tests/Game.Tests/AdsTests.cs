using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StubsAndroid;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>
/// The ads (Ads and its providers): the splash and game-over interstitials, the menus' banner, the
/// free lives and the continue by rewarded ads, the cases without ads, then Ads' own rules.
/// </summary>
public class AdsTests : MenuTest, IDisposable
{
	static readonly string[] Settings = { "GAME_PLUGINS", "GAME_BUILDCONFIG", "GAME_COUNTRY", "GAME_AD_COINS" };

	public AdsTests()
	{
		foreach(string setting in Settings)
			Environment.SetEnvironmentVariable(setting, null);
		Environment.SetEnvironmentVariable("GAME_AD_COINS", "2");
		HUDPlayStage.willShowInterstitial = false;
		HighLevelGameFlow.WatchVideoHasBeenProposedToContinue = false;
		ValbezoTapjoyAndroidManager._callbackToCheckCoins = null;
		TapjoyPlugin.instance().Coins = 0;
		ApplifierPlugin.instance().Coins = 0;
	}

	public void Dispose()
	{
		foreach(string setting in Settings)
			Environment.SetEnvironmentVariable(setting, null);
	}

	#region Helpers
	/// <summary>What the run writes to the log.</summary>
	static int Count(string log, string text)
	{
		return log.Split(new[] { text }, StringSplitOptions.None).Length - 1;
	}

	const string InterstitialShown = "[Plugin Chartboost] showInterstitial";

	static GameItem Item(string name)
	{
		return Shop.Instance.GetGameItem(name);
	}

	/// <summary>One life left, the last used now (none regained yet).</summary>
	static void OneLife()
	{
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", DateTime.UtcNow.ToBinary());
		Item("RefillOneLifeItem").OwnedCount = 1;
	}

	/// <summary>The level list, its transition done, the tutorial finished.</summary>
	static void OpenPlay()
	{
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		Click("PlayButton");
		Assert.True(RunUntil(() => GameScene.Play.StageIsActive && Find("PlayBackButton").collider.enabled, 60), "the level list never opened");
	}

	/// <summary>Level 1 started, then run without input until the character dies (the continue offer).</summary>
	static void PlayUntilDeath()
	{
		UnityEngine.Random.seed = 12345;
		Click("LevelButton(Clone)000");
		Assert.True(RunUntil(() => ActiveStage("InGameStageOceanRun") != null, 300));
		Assert.True(RunUntil(() => GameScene.ContinueMenu.StageIsActive, 3000), "the character never died");
	}

	/// <summary>Once the title shows: the Google sign-in offered to a fresh save declined, Play clickable.</summary>
	static void OnTheTitle()
	{
		Assert.True(RunUntil(() => GameScene.Title.StageIsActive, 3000), "the title never showed");
		RunUntil(() => NotificationsManager.DisplayingPopup, 5);
		if(NotificationsManager.CurrentPopup is YesNoPopup)
			Click("GooglePopupNoButton");
		Assert.True(RunUntil(() => Find("PlayButton").collider.enabled, 30));
	}

	static void ClickWhenEnabled(string name)
	{
		Assert.True(RunUntil(() => Find(name) != null && Find(name).collider.enabled, 300), name + " never clickable");
		Click(name);
	}
	#endregion

	#region Jobs
	[Fact]
	public void TheSplashInterstitialShowsOnTheFirstTitleEntryOnlyAndBlocksInputWhileShown()
	{
		string log = Logged(() =>
		{
			GameScene.Build();
			Assert.True(RunUntil(() => NotificationsManager.InputDisabled, 3000), "no interstitial on the title");
			Assert.True(GameScene.Title.StageIsActive);
			Assert.True(RunUntil(() => !NotificationsManager.InputDisabled, 3));
			OnTheTitle();
			OpenPlay();
			Click("PlayBackButton");
			Assert.True(RunUntil(() => GameScene.Title.StageIsActive && Find("PlayButton").collider.enabled, 60));
		});

		Assert.Equal(1, Count(log, InterstitialShown));
	}

	[Fact]
	public void TheBannerShowsOnTheMenusAndHidesInGame()
	{
		BootToTitle();
		Assert.True(MoPubPlugin.instance().BannerShown);
		Assert.Equal("menus", MoPubPlugin.instance().BannerLocation);
		Assert.True(Ads.Instance.DisplayingBanner);

		OpenPlay();
		Click("LevelButton(Clone)000");
		Assert.True(RunUntil(() => ActiveStage("InGameStageOceanRun") != null, 300));
		Assert.False(MoPubPlugin.instance().BannerShown);
	}

	[Fact]
	public void QuittingFromGameOverShowsAnInterstitialOnThePlayScreen()
	{
		BootToTitle();
		OpenPlay();
		PlayUntilDeath();
		Assert.True(RunUntil(() => GameScene.GameOverMenu.StageIsActive, 600));

		string log = Logged(() =>
		{
			ClickWhenEnabled("GameOverQuitButton");
			Assert.True(RunUntil(() => GameScene.Play.StageIsActive, 60));
			Frames(3);
		});

		Assert.Equal(1, Count(log, InterstitialShown));
		Assert.False(HUDPlayStage.willShowInterstitial);
		Assert.False(NotificationsManager.InputDisabled);
		Assert.True(MoPubPlugin.instance().BannerShown);
	}

	/// <summary>The lives' free button tries a video then the offer wall; the offer wall button the wall: Tapjoy's wall earns 2 coins.</summary>
	[Theory]
	[InlineData("FreeLivesButton")]
	[InlineData("OfferwallButton")]
	public void AFreeLifeByRewardedAdsGivesTheCoinsAsLivesAndSpendsThem(string button)
	{
		BootToTitle();
		OneLife();
		OpenPlay();

		ClickWhenEnabled(button);
		Assert.True(RunUntil(() => Item("RefillOneLifeItem").OwnedCount == 3, 10));
		Frames(2);

		Assert.Equal(0, TapjoyPlugin.instance().Coins);
		Assert.Equal("3", Find("LifeCounterLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void AContinueByVideoResumesTheRunAndSpendsTheCoins()
	{
		Environment.SetEnvironmentVariable("GAME_PLUGINS", "valbezo.applifier=on");
		BootToTitle();
		OpenPlay();
		PlayUntilDeath();
		Assert.Null(Find("ContinueBuyButton"));

		ClickWhenEnabled("ContinueWatchVideoButton");
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive, 10), "the run never resumed");

		Assert.False(GameScene.ContinueMenu.StageIsActive);
		Assert.Equal(0, ApplifierPlugin.instance().Coins);
	}

	/// <summary>
	/// No ad plug-in is called and no rewarded ad is offered: once the no-ads item is owned (the
	/// play screen turns ads off, the next start keeps them off), on a premium build, or when the
	/// player answers "under 13" to the age gate of a US phone.
	/// </summary>
	[Theory]
	[InlineData("owned")]
	[InlineData("premium")]
	[InlineData("under13")]
	public void NoAdsAtAll(string reason)
	{
		if(reason == "owned")
		{
			BootToTitle();
			Item("NoAdsItem").Give(1);
			OpenPlay();
			Assert.False(Ads.IsEnable);
			Assert.False(MoPubPlugin.instance().BannerShown);
			EngineHost.Shutdown();
			EngineHost.ResetWorld();
			ResetSingletons();
		}
		if(reason == "premium")
			Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", "valbezo.application.type=premium");
		if(reason == "under13")
			Environment.SetEnvironmentVariable("GAME_COUNTRY", "en_US");

		string log = Logged(() =>
		{
			if(reason == "under13")
			{
				GameScene.Build();
				Assert.True(RunUntil(() => NotificationsManager.CurrentPopup is COPPAPopup, 100));
				Click("COPPANo");
				OnTheTitle();
			}
			else
				BootToTitle();
			OneLife();
			OpenPlay();
			Frames(2);
		});

		Assert.False(Ads.IsEnable);
		Assert.DoesNotContain("[Plugin Chartboost]", log);
		Assert.DoesNotContain("[Plugin MoPub]", log);
		Assert.DoesNotContain("[Plugin Tapjoy]", log);
		Assert.Null(Find("FreeLivesButton"));
		Assert.Null(Find("OfferwallButton"));
	}
	#endregion

	#region Rules
	sealed class Interstitials : IAdsInterstialProvider
	{
		public readonly string Name;
		public bool Cached;
		public bool CacheSucceeds;
		public readonly List<string> Calls;

		public Interstitials(string name, List<string> calls)
		{
			Name = name;
			Calls = calls;
		}

		public void Initialize() { }
		public void OnBackPressed() { }
		public bool IsInterstitialCached(string location) { return Cached; }

		public void CacheInterstitial(string location, Action<bool> completion)
		{
			Calls.Add("cache " + Name);
			completion(CacheSucceeds);
		}

		public void ShowInterstitial(string location, Action<bool> completion)
		{
			Calls.Add("show " + Name);
			completion(true);
		}
	}

	/// <summary>Ads as InitAllAds leaves it with providers A, B, C and doNotDisplayAdIfNotCached: shows start at B.</summary>
	static Ads ThreeInterstitials(string cached, string cacheSucceeds, List<string> calls)
	{
		Ads ads = new Ads();
		List<IAdsInterstialProvider> providers = new List<IAdsInterstialProvider>();
		foreach(string name in new[] { "A", "B", "C" })
			providers.Add(new Interstitials(name, calls) { Cached = cached.Contains(name), CacheSucceeds = cacheSucceeds.Contains(name) });
		Scene.Set(ads, "_interstitialProviders", providers);
		Scene.Set(ads, "_bAdsEnabled", true);
		Scene.Set(ads, "_bDoNotDisplayedAdIfNotCached", true);
		Scene.Set(ads, "_currentShowInterstitialIndice", 1);
		Scene.Set(ads, "_startShowInterstitialIndice", 1);
		return ads;
	}

	/// <summary>Two shows in a row: each lap starts after the last provider visited and skips the uncached ones.</summary>
	[Theory]
	[InlineData("ABC", "show B,show C")]
	[InlineData("AC", "show C,show A")]
	[InlineData("A", "show A,show A")]
	[InlineData("", "")]
	public void InterstitialsRotateOverTheCachedProviders(string cached, string expected)
	{
		List<string> calls = new List<string>();
		Ads ads = ThreeInterstitials(cached, "", calls);
		List<bool> results = new List<bool>();

		ads.ShowInterstitial("", results.Add);
		ads.ShowInterstitial("", results.Add);

		Assert.Equal(expected, string.Join(",", calls));
		Assert.Equal(Enumerable.Repeat(cached.Length > 0, 2), results);
		Assert.False(NotificationsManager.InputDisabled);
	}

	/// <summary>A cache request asks the providers after the last one cached until one succeeds, at most one lap.</summary>
	[Theory]
	[InlineData("ABC", "cache B,cache C", true)]
	[InlineData("C", "cache B,cache C,cache A,cache B,cache C", true)]
	[InlineData("A", "cache B,cache C,cache A,cache B,cache C,cache A", true)]
	[InlineData("", "cache B,cache C,cache A,cache B,cache C,cache A", false)]
	public void CachingGoesOnFromTheLastProviderCached(string succeeds, string expected, bool result)
	{
		List<string> calls = new List<string>();
		Ads ads = ThreeInterstitials("", succeeds, calls);
		List<bool> results = new List<bool>();

		ads.CacheInterstitial("", results.Add);
		ads.CacheInterstitial("", results.Add);

		Assert.Equal(expected, string.Join(",", calls));
		Assert.Equal(new[] { result, result }, results);
	}

	sealed class Offers : IAdsOfferProvider
	{
		public Action<OfferData> PendingCheck;
		public readonly List<string> Spent = new List<string>();

		public void Initialize() { }
		public void ShowOfferwall(Action<bool> completion) { completion(true); }
		public void ShowOffer(Action<bool> completion) { completion(true); }
		public void CheckOfferwallCoins(Action<OfferData> completion) { PendingCheck = completion; }
		public bool IsOfferAvailable() { return true; }
		public void CacheOffer(Action<bool> completion) { }
		public ERewardedAdsType GetFeatures() { return ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY; }
		public void SpendCoins(string context, int amount) { Spent.Add(context + "/" + amount); }

		public void Answer(int coins)
		{
			Action<OfferData> check = PendingCheck;
			PendingCheck = null;
			check(new OfferData(coins, string.Empty, this, "wall"));
		}
	}

	/// <summary>
	/// A second check is refused only while a pass runs; a check left unspent (a failed save) does
	/// not block the next one; SpendRewardCoins spends the open check once.
	/// </summary>
	[Fact]
	public void ACoinCheckIsRefusedOnlyWhileItsPassRunsAndSpentOnce()
	{
		Offers provider = new Offers();
		Ads ads = new Ads();
		Scene.Set(ads, "_offerProviders", new List<IAdsOfferProvider> { provider });
		List<OfferData> first = null, refused = null, next = null;

		ads.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY, list => first = new List<OfferData>(list));
		ads.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY, list => refused = new List<OfferData>(list));
		Assert.Empty(refused);
		provider.Answer(3);
		Assert.Equal(3, first.Single().Amount);

		ads.CheckRewardedCoinsOnAds(ERewardedAdsType.E_REWARDED_ADS_TYPE_ANY, list => next = new List<OfferData>(list));
		Assert.NotNull(provider.PendingCheck);
		provider.Answer(5);
		ads.SpendRewardCoins(next);
		ads.SpendRewardCoins(next);

		Assert.Equal(new[] { "wall/5" }, provider.Spent);
	}

	/// <summary>The lives are given, but while the save fails the coins stay with the plug-in, to be given again.</summary>
	[Fact]
	public void CoinsAreSpentOnlyAfterTheSaveSucceeds()
	{
		BootToTitle();
		OneLife();
		OpenPlay();
		string blocker = Path.Combine(DataDir, "blocker");
		File.WriteAllText(blocker, "");
		Scene.Set(UserSettingsSystem.Instance, "_localSaveProvider", new UserSettingsSerializerLocalFile(Path.Combine(blocker, "UserSettings.json")));

		ClickWhenEnabled("OfferwallButton");
		Assert.True(RunUntil(() => Item("RefillOneLifeItem").OwnedCount == 3, 10));
		Frames(2);

		Assert.Equal(2, TapjoyPlugin.instance().Coins);
	}
	#endregion
}
