/*
 * The shop screen ("ShopMenu", HUDShopOceanRun): a scroll view and grid that the stage fills with
 * clones of the row template, one a shop entry tagged AppearsInShopMenu, in the order of the tag's
 * value ("ShopRow(Clone)000", "ShopRow(Clone)001"...; click a row's button as
 * "ShopRow(Clone)003/ShopRowBuyButton"). A row shows the entry's title, description, sprite,
 * price, owned count and promotion; its Buy button buys at once (PurchaseDisplayer.OnBuy, virtual
 * money or store), its Store button opens the buy popup, which buys at once (DirectBuyButton; the
 * popup takes in-apps only). Above the list: the money and lives owned, restore purchases and back.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
	public const string ShopStageName = "ShopMenu";
	public static HUDShopOceanRun ShopStage;

	static partial void BuildShop(List<object> menus)
	{
		ShopStage = Scene.Make<HUDShopOceanRun>(ShopStageName, UiRoot);
		GameObject stage = ShopStage.gameObject;
		stage.AddComponent<UIPanel>();
		Transform t = ShopStage.transform;

		Label("ShopTitleLabel", t, 0f, 450f, "Shop");
		// The money is the count of the one item of the Pearls500 in-app; the lives are RefillOneLifeItem.
		ItemsOwned("PearlsOwned", t, 500f, 450f, "Pearls500");
		ItemsOwned("LivesOwned", t, 700f, 450f, "RefillOneLifeItem");

		// The vertical list of entries (the row template below).
		Scene.Set(ShopStage, "_gridItems", BuildScrollList(ShopStage, "Shop", false, 1400f, 160f, ShopRowTemplate));

		Scene.Set(ShopStage, "_popupBuy", BuyPopupTemplate("ShopBuyPopup"));

		GameObject restore = MessageButton("ShopRestoreButton", t, -500f, -450f, null, stage, "OnRestorePurchases");
		Scene.Set(ShopStage, "_restoreButton", restore.GetComponent<UIButton>());
		GameObject processing = Widget<UISprite>("ShopProcessing", t, -300f, -450f).gameObject;
		processing.SetActive(false);
		Scene.Set(ShopStage, "_processing", processing);

		BackButton("ShopBackButton", ShopStage);

		menus.Add(ShopStageName);
		menus.Add(ShopStage);
	}

	/// <summary>A label showing, every frame, the count owned of the single item of an entry.</summary>
	static void ItemsOwned(string name, Transform parent, float x, float y, string entry)
	{
		GameObject go = Scene.Object(name, parent);
		ContainerItemsOwned owned = go.AddComponent<ContainerItemsOwned>();
		Scene.Set(owned, "_labelQuantity", Widget<UILabel>(name + "Label", go.transform, x, y));
		Scene.Set(owned, "_shopEntryName", entry);
		go.SetActive(true);
	}

	#region Entry list
	/// <summary>
	/// One entry: its displayers (purchase, title and description, owned count, price, promotion)
	/// on the root, which the Buy button calls (OnBuy); the Store button opens the buy popup.
	/// Status, purchasing text and spinner stay hidden until a purchase starts.
	/// </summary>
	static UIDragScrollView ShopRowTemplate(UIGrid grid)
	{
		GameObject root = Scene.Object("ShopRow");
		root.AddComponent<BoxCollider>().size = new Vector3(grid.cellWidth, grid.cellHeight, 1f);
		UIDragScrollView drag = root.AddComponent<UIDragScrollView>();
		PurchaseDisplayer purchase = root.AddComponent<PurchaseDisplayer>();
		BuyItemInfoDisplayer info = root.AddComponent<BuyItemInfoDisplayer>();
		NumberOfItemOwnedDisplayer owned = root.AddComponent<NumberOfItemOwnedDisplayer>();
		InAppPriceDisplayer price = root.AddComponent<InAppPriceDisplayer>();
		PromoInfoDisplayer promo = root.AddComponent<PromoInfoDisplayer>();
		Transform t = root.transform;

		UILabelValbezo title = Label("ShopRowTitle", t, -400f, 40f, null);
		UILabelValbezo desc = Label("ShopRowDesc", t, -400f, -20f, null);
		UISprite sprite = Widget<UISprite>("ShopRowSprite", t, -620f, 0f);
		UILabel priceLabel = Widget<UILabel>("ShopRowPrice", t, 300f, 0f);
		UILabel ownedLabel = Widget<UILabel>("ShopRowOwned", t, 150f, 0f);
		GameObject alreadyOwned = Widget<UISprite>("ShopRowAlreadyOwned", t, 150f, 0f).gameObject;
		alreadyOwned.SetActive(false);

		GameObject buy = MessageButton("ShopRowBuyButton", t, 500f, 0f, null, root, "OnBuy");
		UILabelValbezo buyLabel = Label("ShopRowBuyLabel", buy.transform, 0f, 0f, null);
		GameObject store = Button("ShopRowStoreButton", t, 650f, 0f, null);
		store.AddComponent<DirectBuyButton>();
		UIButtonMessage storeMessage = store.AddComponent<UIButtonMessage>();
		storeMessage.target = store;
		storeMessage.functionName = "OnBuy";

		UILabelValbezo status = Label("ShopRowStatus", t, 500f, -50f, null);
		status.gameObject.SetActive(false);
		UILabelValbezo purchasing = Label("ShopRowPurchasing", t, 500f, -50f, null);
		purchasing.gameObject.SetActive(false);
		GameObject processing = Widget<UISprite>("ShopRowProcessing", t, 500f, 0f).gameObject;
		processing.SetActive(false);

		Scene.Set(purchase, "_titleLabel", title);
		Scene.Set(purchase, "_descLabel", desc);
		Scene.Set(purchase, "_sprite", sprite);
		Scene.Set(purchase, "_buttonLabel", buyLabel);
		Scene.Set(purchase, "_priceLabel", priceLabel);
		Scene.Set(purchase, "_buyButton", buy);
		Scene.Set(purchase, "_statusLabel", status);
		Scene.Set(purchase, "_purchasingLabel", purchasing);
		Scene.Set(purchase, "_processingPurchase", processing);

		Scene.Set(info, "_title", title);
		Scene.Set(info, "_desc", desc);
		Scene.Set(info, "_sprite", sprite);
		Scene.Set(info, "_buttonLabel", buyLabel);
		Scene.Set(info, "_buttonBuy", buy);

		Scene.Set(owned, "_labelQuantity", ownedLabel);
		Scene.Set(owned, "_alreadyOwned", alreadyOwned);
		Scene.Set(owned, "_buttonBuy", buy.GetComponent<UIButton>());
		Scene.Set(owned, "_labelPrice", priceLabel);

		Scene.Set(price, "_labelPrice", priceLabel);

		Scene.Set(promo, "_promoLabel", Label("ShopRowPromo", t, 300f, 50f, null));
		Scene.Set(promo, "_promoSprite", Widget<UISprite>("ShopRowPromoSprite", t, 380f, 50f));
		return drag;
	}
	#endregion
}
