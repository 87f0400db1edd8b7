/*
 * Drives the shop screen opened from the title: the rows it lists, buying with pearls, paid in-app
 * purchases through stub billing plugins, restore, and the store popup. It also checks price
 * parsing and arithmetic, promo periods, promo creation and entry dependencies by calling the shop
 * classes directly. The helpers find a row by the localization key of its title, read its labels,
 * and click a button inside it, then wait two frames for the effects. Pearls are read as money
 * slot 0 and also as the "Pearls" item. Dispose clears both stubs' static Paid flags and the build
 * config variable so that a paid purchase or a forced store does not carry into the next test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StubsAndroid;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>The shop screen entered from the title, and the shop's rules through its own classes.</summary>
public class ShopTests : MenuTest, IDisposable
{
	public void Dispose()
	{
		BillingGooglePlayPlugin.Paid = false;
		DebugFakeShopDriver.Paid = false;
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", null);
	}

	static GameItem Item(string name)
	{
		return Shop.Instance.GetGameItem(name);
	}

	static int Pearls
	{
		get { return Shop.Instance.GetCurrentMoney(0); }
	}

	/// <summary>From the title to the shop screen, once its buttons take input.</summary>
	static void EnterShop()
	{
		Click("ShopButton");
		Assert.True(RunUntil(() => Find("ShopBackButton") != null && Find("ShopBackButton").collider.enabled, 30));
	}

	/// <summary>The rows on screen, in list order.</summary>
	static List<GameObject> Rows()
	{
		// Only rows that are active in the hierarchy count; all of them are clones, so sorting
		// their names ordinally gives the order in which they are listed.
		return EngineHost.AllObjects.Where(go => go.activeInHierarchy && go.name.StartsWith("ShopRow(Clone)"))
			.OrderBy(go => go.name, StringComparer.Ordinal).ToList();
	}

	static UILabel RowLabel(GameObject row, string name)
	{
		// Searches inactive children too and throws if no label has that name.
		return row.GetComponentsInChildren<UILabel>(true).First(l => l.name == name);
	}

	static string Key(GameObject row, string name)
	{
		// Reads the localization key rather than the text, so the assertions don't depend on the
		// current language.
		return ((UILabelValbezo)RowLabel(row, name)).KeyLoc;
	}

	/// <summary>The row showing the entry (its title key is ENTRY_Title).</summary>
	static GameObject Row(string entry)
	{
		// Single throws on zero or several matches, so a missing or duplicated entry fails the
		// test at this point.
		return Rows().Single(r => Key(r, "ShopRowTitle") == entry + "_Title");
	}

	static GameObject ClickIn(GameObject row, string button)
	{
		// First throws if the row has no child with that name; inactive children are searched too.
		UICamera.SimulateClick(row.GetComponentsInChildren<Transform>(true).First(t => t.name == button).gameObject);
		Frames(2);
		return row;
	}

	#region Jobs
	[Fact]
	public void TheShopScreenListsItsTaggedEntriesInOrderWithPricesAndOwnedCounts()
	{
		BootToTitle();
		Item("StarterSpeedItem").Give(2);
		EnterShop();

		List<GameObject> rows = Rows();
		// Pearl-priced entries come before the in-app ones, which are NoAds, RefillLives and
		// Pearls500.
		Assert.Equal(new[] { "StarterX2", "StarterSpeed", "StarterPack", "RefillOneLifeItem", "RefillLivesItem",
			"ImprovedNumberOfLivesItem", "RefillLives", "NoAds", "Pearls500" }.Select(e => e + "_Title"), rows.Select(r => Key(r, "ShopRowTitle")));
		// Pearl prices are shown as plain numbers and in-app prices as currency strings.
		Assert.Equal(new[] { "96", "96", "168", "25", "100", "400", "$0.99", "$0.99", "$0.99" }, rows.Select(r => RowLabel(r, "ShopRowPrice").text));
		Assert.Equal("0", RowLabel(Row("StarterX2"), "ShopRowOwned").text);
		// Shows the two StarterSpeedItem given before the screen opened.
		Assert.Equal("2", RowLabel(Row("StarterSpeed"), "ShopRowOwned").text);
		Assert.Equal("0", Find("PearlsOwnedLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void BuyingWithPearlsSpendsThemGivesTheItemAndIsKeptAfterARestart()
	{
		BootToTitle();
		Item("Pearls").Give(200);
		EnterShop();

		// One StarterX2 buy costs 96 and gives three StarterX2Item: pearls go from 200 to 104 and
		// the owned count from 0 to 3, and both labels update.
		GameObject row = ClickIn(Row("StarterX2"), "ShopRowBuyButton");

		Assert.Equal("InApp_Purchase_Completed", Key(row, "ShopRowStatus"));
		Assert.Equal(104, Pearls);
		Assert.Equal(104, Item("Pearls").OwnedCount);
		Assert.Equal(3, Item("StarterX2Item").OwnedCount);
		Assert.Equal("3", RowLabel(row, "ShopRowOwned").text);
		Assert.Equal("104", Find("PearlsOwnedLabel").GetComponent<UILabel>().text);

		// The same row buys again.
		ClickIn(row, "ShopRowBuyButton");
		// The second buy takes 104 - 96 = 8 pearls left and 3 + 3 = 6 items.
		Assert.Equal(8, Pearls);
		Assert.Equal(6, Item("StarterX2Item").OwnedCount);

		// A restart without a quit: only what was saved comes back.
		EngineHost.ResetWorld();
		ResetSingletons();
		BootToTitle();
		Assert.Equal(8, Pearls);
		Assert.Equal(6, Item("StarterX2Item").OwnedCount);
	}

	[Fact]
	public void ABuyWithoutEnoughPearlsIsRefused()
	{
		BootToTitle();
		Item("Pearls").Give(99);
		EnterShop();

		// RefillLivesItem costs 100, one more than the 99 given, so the buy fails with the unknown
		// error and nothing is spent or given.
		GameObject row = ClickIn(Row("RefillLivesItem"), "ShopRowBuyButton");

		Assert.Equal("InApp_Error_Unknown", Key(row, "ShopRowStatus"));
		Assert.Equal(99, Pearls);
		Assert.Equal(0, Item("RefillLivesItem").OwnedCount);
	}

	[Fact]
	public void AnUnpaidInAppIsRefusedAndGivesNothing()
	{
		BootToTitle();
		EnterShop();

		// No stub has Paid set, so the purchase is reported as canceled and the shop leaves its
		// buying state.
		GameObject row = ClickIn(Row("Pearls500"), "ShopRowBuyButton");

		Assert.Equal("InApp_Error_Canceled", Key(row, "ShopRowStatus"));
		Assert.Equal(0, Pearls);
		Assert.False(Shop.Instance.Buying);
	}

	[Fact]
	public void ARestoreEndsWithNothingRestored()
	{
		BootToTitle();
		EnterShop();
		int finished = 0;
		// Counts finish events; after the click the restore must have ended exactly once, with the
		// button enabled again and no processing overlay.
		Shop.Instance.RestoreNonConsumablesHasFinished += () => ++finished;

		Click("ShopRestoreButton");

		Assert.Equal(1, finished);
		Assert.True(Find("ShopRestoreButton").collider.enabled);
		Assert.Null(Find("ShopProcessing"));
		// Nothing was restored, so every row still shows its buy button and no item is owned.
		Assert.All(Rows(), r => Assert.NotNull(r.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "ShopRowBuyButton")));
		Assert.All(new[] { "NoAdsItem", "InfiniteLivesItem", "RefillLivesItem", "UnlockEpisode2Item", "Pearls" }, n => Assert.Equal(0, Item(n).OwnedCount));
	}

	[Fact]
	public void APricePromoLowersThePriceAndATwoForOneGivesTwo()
	{
		BootToTitle();
		Item("Pearls").Give(200);
		int lives = Item("RefillOneLifeItem").OwnedCount;
		EnterShop();

		// The StarterSpeed promo lowers the price from 96 to 77: 200 - 77 = 123 left.
		ClickIn(Row("StarterSpeed"), "ShopRowBuyButton");
		Assert.Equal(200 - 77, Pearls);
		Assert.Equal(3, Item("StarterSpeedItem").OwnedCount);

		// RefillOneLifeItem costs 25 and its two-for-one promo gives two lives: 123 - 25 = 98
		// left.
		ClickIn(Row("RefillOneLifeItem"), "ShopRowBuyButton");
		Assert.Equal(200 - 77 - 25, Pearls);
		Assert.Equal(lives + 2, Item("RefillOneLifeItem").OwnedCount);
	}

	[Fact]
	public void TheDebugShopCommandsGiveItems()
	{
		BootToTitle();
		DebugConsole console = UnityEngine.Object.FindObjectOfType<DebugConsole>();

		// Execute returns true when a command is accepted; on a fresh save, the first command
		// leaves exactly 50 pearls.
		Assert.True(console.Execute("FreeMoneyShop 50"));
		Assert.True(console.Execute("Shop.ShopGiveItem ContinueItem"));

		Assert.Equal(50, Pearls);
		Assert.Equal(1, Item("ContinueItem").OwnedCount);
	}
	#endregion

	#region Screen
	[Fact]
	public void AnOwnedNonConsumableStaysListedAsOwnedWithoutItsBuyButtonAndUnlocksWhatDependsOnIt()
	{
		BootToTitle();
		Item("ImprovedNumberOfLivesItem").Give(1);
		EnterShop();

		GameObject row = Row("ImprovedNumberOfLivesItem");
		// An owned non-consumable shows no count but an already-owned marker, and its buy button
		// is gone (only active children are searched here).
		Assert.Equal("", RowLabel(row, "ShopRowOwned").text);
		Assert.NotNull(row.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "ShopRowAlreadyOwned"));
		Assert.Null(row.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "ShopRowBuyButton"));
		// InfiniteLives is listed only because its dependency, ImprovedNumberOfLivesItem, is now
		// owned.
		Assert.NotNull(Row("InfiniteLives"));
	}

	[Theory]
	[InlineData("NoAds", true)]
	[InlineData("StarterX2", false)]
	public void TheStoreButtonOpensTheBuyPopupOfAnInAppOnly(string entry, bool inApp)
	{
		BootToTitle();
		Item("Pearls").Give(200);
		EnterShop();

		// For the in-app NoAds the store button opens a BuyPopup, whose status reads canceled
		// because nothing is paid; for the pearl-priced StarterX2 no popup opens. Either way
		// nothing is bought.
		ClickIn(Row(entry), "ShopRowStoreButton");

		Assert.Equal(inApp, NotificationsManager.CurrentPopup is BuyPopup);
		if(inApp)
		{
			Assert.Equal("InApp_Error_Canceled", ((UILabelValbezo)RowLabel(NotificationsManager.CurrentPopup.gameObject, "ShopBuyPopupStatusLabel")).KeyLoc);
			Click("ShopBuyPopupCloseButton");
			Assert.False(NotificationsManager.DisplayingPopup);
		}
		Assert.Equal(200, Pearls);
		Assert.Equal(0, Item(entry + "Item").OwnedCount);
	}
	#endregion

	#region Rules
	[Theory]
	[InlineData("25", "Pearls", 25)]
	[InlineData("3:StarterX2Item", "StarterX2Item", 3)]
	[InlineData("2:Pearls,1:ContinueItem", "Pearls", 2)]
	[InlineData("2:Pearls,1:ContinueItem", "ContinueItem", 1)]
	[InlineData("1:NoSuchItem", "NoSuchItem", 0)]
	[InlineData("1:NoAdsItem", "NoAdsItem", 0)]
	public void APriceParsesIntoACountPerConsumable(string text, string item, int count)
	{
		BootToTitle();
		Assert.Equal(count, VirtualPrice.Parse(text, "Test").GetCountForConsumable(item));
	}

	[Theory]
	[InlineData("10", "+", "4", 14)]
	[InlineData("2:ContinueItem", "+", "5", 5)]
	[InlineData("10", "-", "4", 6)]
	[InlineData("4", "-", "10", 0)]
	[InlineData("5", "*", "0.5", 2)]
	[InlineData("7", "*", "0.5", 4)]
	[InlineData("10", "/", "4", 2)]
	public void PriceArithmeticRoundsToEvenAndDropsWhatFallsToZero(string left, string op, string right, int pearls)
	{
		BootToTitle();
		VirtualPrice price = VirtualPrice.Parse(left, "Test");
		// The invariant culture makes "0.5" parse the same under any locale.
		float scalar = float.Parse(right, CultureInfo.InvariantCulture);
		VirtualPrice result = op == "+" ? price + VirtualPrice.Parse(right, "Test")
			: op == "-" ? price - VirtualPrice.Parse(right, "Test")
			: op == "*" ? price * scalar : price / scalar;
		Assert.Equal(pearls, result.GetCountForConsumable("Pearls"));
	}

	[Theory]
	[InlineData("{0:dd/MM/yyyy}", 0, true)]
	[InlineData("{0:dd/MM/yyyy}", -1, false)]
	[InlineData("01/01/2000:{0:dd/MM/yyyy}", 0, true)]
	[InlineData("01/01/2000:{0:dd/MM/yyyy}", -1, false)]
	[InlineData("{0:dd/MM/yyyy}:31/12/2099", 1, false)]
	[InlineData("Recurring:{0:dddd}", 0, true)]
	[InlineData("Recurring:{0:dddd}", 1, false)]
	[InlineData("Recurring:{0:%d}", 0, true)]
	[InlineData("Recurring:{0:%d}/{0:%M}", 0, true)]
	[InlineData("Recurring:{0:%d}/{0:%M}", 1, false)]
	public void APromoIsActiveOnlyWithinItsPeriod(string format, int dayOffset, bool active)
	{
		// The invariant culture gives English weekday names and "/" separators, matching what the
		// period parser is expected to read.
		string period = string.Format(CultureInfo.InvariantCulture, format, DateTime.Today.AddDays(dayOffset));
		Assert.Equal(active, PromoPeriod.CreatePromoPeriod(period).NowInPeriod());
	}

	[Theory]
	[InlineData("80%", "01/01/2024:31/12/2099", typeof(PercentagePricePromo))]
	[InlineData("2For1", "01/01/2024:31/12/2099", typeof(TwoForOneQuantityPromo))]
	[InlineData("30:Pearls", "01/01/2024", typeof(ReplacingPricePromo))]
	[InlineData("80%", "31/02/2024", null)]
	[InlineData("80%", "Recurring:Funday", null)]
	[InlineData("half", "01/01/2024", null)]
	public void APromoIsMadeFromItsTypeAndDateOrRefused(string type, string date, Type kind)
	{
		BootToTitle();
		IPromo promo = PromoFactory.CreatePromo(type, date, "Test");
		Assert.Equal(kind, promo == null ? null : promo.GetType());
	}

	[Theory]
	[InlineData("StarterPack", "", false, true)]
	[InlineData("StarterPack", "StarterX2Item", false, true)]
	[InlineData("StarterPack", "StarterX2Item,StarterSpeedItem", false, false)]
	[InlineData("StarterPack", "StarterX2Item,StarterSpeedItem", true, true)]
	[InlineData("InfiniteLives", "", false, false)]
	[InlineData("InfiniteLives", "ImprovedNumberOfLivesItem", false, true)]
	[InlineData("ImprovedNumberOfLivesItem", "InfiniteLivesItem", false, false)]
	public void AnEntryCanBeBoughtOnlyWhenItsDependenciesAreMet(string entry, string owned, bool offered, bool met)
	{
		BootToTitle();
		// RemoveEmptyEntries turns the empty string into no items at all.
		foreach(string item in owned.Split(',', StringSplitOptions.RemoveEmptyEntries))
			Item(item).Give(1);
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, "StarterPackOffered", offered);

		Assert.Equal(met, Shop.Instance.GetShopEntry(entry).DependenciesAreSatisfied(false));
	}

	[Fact]
	public void AnEmptyTagIsRefusedWithoutThrowing()
	{
		BootToTitle();
		Assert.False(Shop.Instance.GetShopEntry("Continue").AddTag(""));
	}

	[Theory]
	[InlineData("StarterX2", "96", "96")]
	[InlineData("StarterSpeed", "96", "77")]
	[InlineData("StarterPack", "168", "168")]
	[InlineData("RefillOneLifeItem", "25", "25")]
	public void APackCostsItsItemsTimesItsRatioBeforeAnyPromo(string entry, string price, string withPromo)
	{
		BootToTitle();
		ShopEntry shopEntry = Shop.Instance.GetShopEntry(entry);
		// With a null promo the base price is shown; StarterSpeed is the only listed entry whose
		// own promo changes it.
		Assert.Equal(price, shopEntry.Price.DisplayedPrice(null));
		Assert.Equal(withPromo, shopEntry.Price.DisplayedPrice(shopEntry.PricePromo));
	}

	[Fact]
	public void AnItemNotBuyableAloneIsNoEntryOfItsOwn()
	{
		BootToTitle();
		// The item exists, but it has no shop entry under the same name.
		Assert.Null(Shop.Instance.GetShopEntry("StarterX2Item"));
		Assert.NotNull(Item("StarterX2Item"));
	}

	[Theory]
	[InlineData("ContinueItem", 3, true)]
	[InlineData("NoAdsItem", 1, false)]
	public void AConsumableCountsUpAndIsUsedWhileANonConsumableIsOwnedOnce(string name, int count, bool used)
	{
		BootToTitle();
		GameItem item = Item(name);
		VirtualShopSave save = new VirtualShopSave();
		// A separate VirtualShopSave must apply the same rule as the item's own count: three for a
		// consumable, one for a non-consumable.
		save.Give(item, 3);

		Assert.True(item.Give(3));
		Assert.Equal(count, item.OwnedCount);
		Assert.Equal(count, save.GetOwnedCount(item));
		Assert.Equal(used, item.Use());
		// A negative amount is refused and returns false.
		Assert.False(item.Give(-10));
	}

	[Theory]
	[InlineData("", "google")]
	[InlineData("valbezo.shop.useDebugFakeShop=true", "debug")]
	public void APaidInAppGivesItsItemsThroughTestOnlyCode(string buildConfig, string store)
	{
		// An empty build config leaves the Google Play stub in use, and the flag switches to the
		// debug driver. Only the stub for the expected store is marked paid, so the purchase
		// succeeds only through that store and must give 500 pearls and store UniquePayingUser as
		// true.
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", buildConfig);
		BillingGooglePlayPlugin.Paid = store == "google";
		DebugFakeShopDriver.Paid = store == "debug";
		BootToTitle();
		EnterShop();

		GameObject row = ClickIn(Row("Pearls500"), "ShopRowBuyButton");

		Assert.Equal("InApp_Purchase_Completed", Key(row, "ShopRowStatus"));
		Assert.Equal(500, Pearls);
		bool payingUser;
		Assert.True(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "UniquePayingUser", out payingUser) && payingUser);
	}
	#endregion
}
