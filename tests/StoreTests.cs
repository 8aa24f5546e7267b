/*
 * Scenario tests for the in-game store built by StoreTest. Each test can seed PlayerPrefs or
 * billing first, then calls Start, which optionally adds a UI with a confirmation popup, activates
 * the scene and runs one frame. The tests then drive the store's static API and check balances,
 * recorded purchases and the save string. Per the asserts, the save holds a flag, coins, diamonds,
 * known items, unlocked items and owned purchases, in that order.
 */
using System;
using System.Linq;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests : StoreTest
{
	IngameStorePopup popup;

	/// <summary>
	/// The UI is only needed where a confirmation popup must appear; without it, coin purchases are
	/// not shown a popup here.
	/// </summary>
	void Start(bool _withUI = false)
	{
		if (_withUI)
		{
			GameObject go = Child(root, "ui", typeof(RectTransform), typeof(Animator), typeof(IngameStoreUI));
			var ui = go.GetComponent<IngameStoreUI>();
			ui.animator = go.GetComponent<Animator>();
			ui.btnRestore = Child(go, "restore", typeof(RectTransform));
			ui.popup = popup = Popup(go);
		}
		root.SetActive(true);
		Host.Frame(0.02f);
	}

	[Fact]
	public void StartRegistersProductsAndReadsOwnedOnes()
	{
		BillingHost.SetDetails("coinpack", "Coins", "0,99 €", 0.99m, "EUR");
		// A receipt present before start is granted during start-up, so bundle reaches OnPurchase
		// and the save without any buy call.
		BillingHost.GiveReceipt("bundle");
		Start();

		Assert.True(IngameStore.inventoryQueried);
		Assert.Equal("0,99 €", Find("coinpack").price);
		Assert.Equal(0.99m, Find("coinpack").priceValue);
		Assert.Equal("EUR", Find("coinpack").currency);
		Assert.Null(Find("hat").price);
		// The title comes from the "NEWS_HEADER" loca id set in Item; hat has no sku, so it gets
		// no store price.
		Assert.Equal("More games", Find("hat").title);
		Assert.Equal(new[] { "bundle" }, purchases);
		Assert.EndsWith(";bundle|", Saved());

		Restart();
		purchases.Clear();
		// After a restart nothing is granted until RePurchaseItems replays the owned list from the
		// save.
		IngameStore.RePurchaseItems();
		Assert.Equal(new[] { "bundle" }, purchases);
		Assert.EndsWith(";bundle|", Saved());
	}

	[Fact]
	public void WithoutSkusBillingFailsToStart()
	{
		foreach (IapCategory category in store.categories)
			foreach (IapItem item in category.items)
				item.sku.skuGoogle = string.Empty;
		// With no skus the store logs the failure and leaves busy and inventoryQueried false,
		// instead of waiting for billing.
		string log = Log(() => Start());

		Assert.Contains("No products available", log);
		Assert.False(IngameStore.busy);
		Assert.False(IngameStore.inventoryQueried);
	}

	[Fact]
	public void BuyWithCoinsAndDiamonds()
	{
		// Seeds 60 coins and 0 diamonds.
		PlayerPrefs.SetString(IngameStore.savekey, "1;60;0;;;");
		Start(true);
		int updates = 0;
		IngameStore.OnCurrenciesUpdated = (c, d, s) => updates++;

		// With the UI present, a coin buy only opens the confirmation and returns false; "no"
		// closes it, and nothing is spent or granted.
		Assert.False(IngameStore.OnBuy("hat", CurrencyType.coins));
		Assert.True(popup.show);
		Assert.Equal("Buy this for 50 coins?", popup.message.text);
		Assert.True(popup.btnYes.activeSelf);
		Assert.False(popup.btnOK.activeSelf);
		popup.OnClick("no");
		Assert.False(IngameStore.OnBuy("hat", CurrencyType.coins));
		Assert.Equal(60, IngameStore.coins);
		Assert.Empty(purchases);
		Assert.Equal(0, updates);

		// "Yes" on the popup from the second OnBuy completes the sale: 60 − 50 = 10 coins.
		popup.OnClick("yes");
		Assert.Equal(10, IngameStore.coins);
		Assert.Equal(new[] { "hat" }, purchases);
		Assert.True(updates > 0);
		Assert.StartsWith("1;10;0;", Saved());

		// A second hat purchase only offers the OK button.
		IngameStore.OnBuy("hat", CurrencyType.coins);
		Assert.True(popup.btnOK.activeSelf);
		Assert.False(popup.btnYes.activeSelf);
		// Cape skips the popup but fails with 0 diamonds; after adding 8, buying it leaves 8 − 5 =
		// 3.
		Assert.False(IngameStore.OnBuy("cape", CurrencyType.diamonds));
		Assert.Equal(new[] { "hat" }, purchases);

		IngameStore.AddDiamonds(8, false);
		Assert.True(IngameStore.OnBuy("cape", CurrencyType.diamonds));
		Assert.Equal(3, IngameStore.diamonds);
		Assert.Equal(new[] { "hat", "cape" }, purchases);
		Assert.False(IngameStore.OnBuy("nothing", CurrencyType.coins));
	}

	[Fact]
	public void BuyForMoneyGrantsOnlyWhatIsPaid()
	{
		Start();
		string saved = Saved();

		// Without PayNextPurchase the next frame reports a failure, busy clears, and neither
		// coins, purchases nor the save change.
		Assert.True(IngameStore.OnBuy("coinpack", CurrencyType.money));
		Assert.True(IngameStore.busy);
		// While busy, a second money purchase is refused.
		Assert.False(IngameStore.OnBuy("coinpack", CurrencyType.money));
		Assert.Contains("OnPurchaseFailed: coinpack", Log(() => Host.Frame(0.02f)));
		Assert.False(IngameStore.busy);
		Assert.Equal(0, IngameStore.coins);
		Assert.Empty(purchases);
		Assert.Equal(saved, Saved());

		BillingHost.PayNextPurchase();
		Assert.True(IngameStore.OnBuy("coinpack", CurrencyType.money));
		Host.Frame(0.02f);
		Assert.False(IngameStore.busy);
		Assert.Equal(100, IngameStore.coins);
		Assert.Equal(new[] { "coinpack" }, purchases);
		Assert.EndsWith(";coinpack|", Saved());

		BillingHost.PayNextPurchase();
		IngameStore.OnBuy("coinpack", CurrencyType.money);
		Host.Frame(0.02f);
		Assert.Equal(200, IngameStore.coins);
		// Each paid coinpack adds 100 coins, and the save still ends with a single coinpack entry.
		Assert.EndsWith(";coinpack|", Saved());
	}

	[Fact]
	public void SavedStateIsReadAndWritten()
	{
		PlayerPrefs.SetString(IngameStore.savekey, "1;120;7;hat|;cape|;bundle|");
		// cape is locked in code, but its id sits in the unlocked field of the save, so loading
		// unlocks it and marks it new.
		store.categories[1].items[1].locked = true;
		Start();

		Assert.Equal(120, IngameStore.coins);
		Assert.Equal(7, IngameStore.diamonds);
		Assert.False(Find("hat").isNew);
		Assert.True(Find("cape").isNew);
		Assert.False(Find("cape").locked);
		IngameStore.RePurchaseItems();
		Assert.Equal(new[] { "bundle" }, purchases);

		// A spend larger than the balance (120 − 121) is refused and the balance stays unchanged.
		Assert.False(IngameStore.AddCoins(-121, true));
		Assert.Equal(120, IngameStore.coins);
		Assert.True(IngameStore.AddCoins(-20, true));
		Assert.True(IngameStore.SetDiamonds(9, true));
		Assert.Equal("1;100;9;hat|;cape|;bundle|", Saved());

		// With false the change is not saved, so the restart restores the saved 100.
		IngameStore.SetCoins(0, false);
		Restart();
		Assert.Equal(100, IngameStore.coins);

		IngameStore.KillSavegames();
		Assert.False(PlayerPrefs.HasKey(IngameStore.savekey));
		Assert.False(PlayerPrefs.HasKey(IngameStore.savekeyFirstStart));

		// Both save strings are rejected: one has too few fields, the other a leading 0, so coins
		// stay 0.
		foreach (string save in new[] { "1;5;5;", "0;5;5;;;" })
		{
			IngameStore.SetCoins(0, false);
			PlayerPrefs.SetString(IngameStore.savekey, save);
			Restart();
			Assert.Equal(0, IngameStore.coins);
		}
	}

	static void Near(TimeSpan _expected, TimeSpan _actual)
	{
		// The offer clock keeps running during the test, so times within 2 seconds count as equal.
		Assert.True((_expected - _actual).Duration() < TimeSpan.FromSeconds(2), "expected " + _expected + ", was " + _actual);
	}

	[Fact]
	public void SpecialOffersFollowTheHoursSinceTheFirstStart()
	{
		IapCategory shop = store.categories[1];
		shop.items = shop.items.Append(Item("later", 1, IapType.standard, null, i => { i.priceCoins = 10; i.specialOfferTimes = new[] { Window(24, 48) }; })).ToArray();
		Start();
		IapItem offer = Find("offer");
		Assert.False(offer.IsPurchasable());
		// Before StartSpecialOfferTimer a timed item reports MinValue and an untimed one MaxValue.
		Assert.Equal(TimeSpan.MinValue, offer.GetTimeLeft());
		Assert.Equal(TimeSpan.MaxValue, Find("hat").GetTimeLeft());

		IngameStore.StartSpecialOfferTimer();
		Host.Frame(0.02f);
		Assert.True(offer.IsPurchasable());
		// The first start is now, hour 0, inside the 0–2 window, so 2 hours remain.
		Near(TimeSpan.FromHours(2), offer.GetTimeLeft());
		Near(TimeSpan.FromHours(2), IngameStore.GetNextSpecialOfferTime());
		Assert.Same(offer, shop.GetNextTemporaryItem());

		PlayerPrefs.SetString(IngameStore.savekeyFirstStart, DateTime.Now.AddHours(-30).ToString("yyyy-MM-dd HH:mm:ss"));
		Restart();
		// 30 hours after the first start falls in the 24–48 window: 48 − 30 = 18 hours left.
		Near(TimeSpan.FromHours(18), Find("offer").GetTimeLeft());
		Near(TimeSpan.FromHours(18), IngameStore.GetSpecialOfferTime("offer"));
		Near(TimeSpan.FromHours(18), IngameStore.GetNextSpecialOfferTime());
		Assert.Equal(TimeSpan.MinValue, IngameStore.GetSpecialOfferTime("hat"));

		PlayerPrefs.SetString(IngameStore.savekeyFirstStart, DateTime.Now.AddHours(-10).ToString("yyyy-MM-dd HH:mm:ss"));
		Restart();
		// At hour 10, offer lies between its windows and GetNextSpecialOfferTime gives MaxValue.
		Assert.False(Find("offer").IsPurchasable());
		Assert.Equal(TimeSpan.MaxValue, IngameStore.GetNextSpecialOfferTime());
	}

	[Fact]
	public void NewItemsAreCountedPerCategory()
	{
		store.categories[1].items[1].locked = true;
		Start();
		int count = -1;
		IngameStore.OnNewItemsChanged = n => count = n;
		IapCategory shop = IngameStore.GetCategory("shop");

		IngameStore.CountNewItems();
		// Counts 3 new items: coinpack, plus hat (sub 0) and bundle (sub 1). cape is locked, and
		// offer is outside a timed window.
		Assert.Equal(3, count);
		Assert.Equal(2, shop.numNew);
		Assert.Equal(1, shop.subCategories[0].numNew);
		Assert.Equal(1, shop.subCategories[1].numNew);

		IngameStore.MarkAsKnown(Find("hat"), true);
		Assert.Equal(2, count);
		Assert.Equal(1, shop.numNew);
		IngameStore.Unlock("cape", true);
		// Unlocking cape makes it new again, raising the count to 3.
		Assert.Equal(3, count);
		IngameStore.MarkAsKnown("bundle", true);
		Assert.Equal(2, count);
		count = -1;
		// Unlocking an already unlocked item still reports the count (2). Only cape is left new,
		// in sub-category 0.
		IngameStore.Unlock(Find("cape"), true);
		Assert.Equal(2, count);
		Assert.Equal(1, shop.subCategories[0].numNew);
		Assert.Equal(0, shop.subCategories[1].numNew);
		IngameStore.OnUIClosed();
		// Closing the UI writes known ids (hat, bundle) and unlocked ids (cape) to the save.
		Assert.Equal("1;0;0;hat|bundle|;cape|;", Saved());

		shop.style = IapCategoryType.hidden;
		IngameStore.CountNewItems();
		// A hidden category drops out of the count, leaving only coinpack.
		Assert.Equal(1, count);
	}
}
