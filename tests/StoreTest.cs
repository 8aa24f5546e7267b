using System;
using System.Collections.Generic;
using GarvoMex;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The store as a scene holds it, with a catalogue of its own, and the callbacks the game sets.
/// </summary>
public abstract class StoreTest : SceneTest
{
	protected GameObject root;
	protected IngameStore store;
	/// <summary>
	/// Purchase counts per item id, filled by OnPurchase and read back through itemDataCallback.
	/// </summary>
	protected readonly Dictionary<string, int> owned = new Dictionary<string, int>();
	/// <summary>
	/// Ids missing here get a limit of 1 from itemDataCallback; the tests buy coinpack more than
	/// once, and it is listed with -1.
	/// </summary>
	protected readonly Dictionary<string, int> limits = new Dictionary<string, int> { { "coinpack", -1 }, { "offer", -1 } };
	protected readonly List<string> purchases = new List<string>();

	protected StoreTest()
	{
		BillingHost.Reset();
		// Each static is set to a fresh instance of its own type, so value types fall back to
		// false or 0. This keeps busy flags and balances from one test out of the next.
		foreach (string property in new[] { "busy", "inventoryQueried", "coins", "diamonds", "timeSinceAppInstalled" })
			typeof(IngameStore).GetProperty(property).SetValue(null, Activator.CreateInstance(typeof(IngameStore).GetProperty(property).PropertyType));
		ILocaManager.Instance().Load(Repo("src/Loca/en.xml"));
		IngameStore.LocaCallback = LocaManager.GetString;
		IngameStore.itemDataCallback = (string _id, out int _purchased, out int _max) =>
		{
			// TryGetValue leaves _purchased at 0 when the id was never bought.
			owned.TryGetValue(_id, out _purchased);
			_max = limits.TryGetValue(_id, out int max) ? max : 1;
		};
		IngameStore.OnPurchase = (id, sku, currency, price) =>
		{
			purchases.Add(id);
			// Counts every grant, so the saved-purchase replay and repeated consumable buys are
			// both visible in owned.
			owned[id] = owned.TryGetValue(id, out int n) ? n + 1 : 1;
		};
		// No-op handlers so the store can always invoke them; individual tests swap in counters.
		IngameStore.OnCurrenciesUpdated = (a, b, c) => { };
		IngameStore.OnNewItemsChanged = a => { };
		root = Root();
		store = NewStore(root);
	}

	protected static IngameStore NewStore(GameObject _root)
	{
		IngameStore store = Child(_root, "store", typeof(IngameStore)).GetComponent<IngameStore>();
		// Prices used by the tests: hat costs 50 coins, cape 5 diamonds, offer 10 coins in the
		// hour windows 0–2 and 24–48. Only coinpack and bundle have a store sku; bundle contains
		// hat and cape.
		store.categories = new[]
		{
			Category("currencies", IapCategoryType.currency, 1, Item("coinpack", 0, IapType.currency, "sku.coins", c => { c.contents.coins = 100; c.consumable = true; c.requestPopup = false; })),
			Category("shop", IapCategoryType.standard, 2,
				Item("hat", 0, IapType.standard, null, i => { i.priceCoins = 50; i.priority = 1; }),
				Item("cape", 0, IapType.standard, null, i => { i.priceDiamonds = 5; i.requestPopup = false; i.priority = 2; }),
				Item("bundle", 1, IapType.bundle, "sku.bundle", i => i.contents.ids = new[] { "hat", "cape" }),
				Item("offer", 1, IapType.standard, null, i => { i.priceCoins = 10; i.specialOfferTimes = new[] { Window(0, 2), Window(24, 48) }; }))
		};
		return store;
	}

	/// <summary>
	/// The game started anew: a new scene with the store, over the saved state.
	/// </summary>
	protected void Restart()
	{
		// The old root is destroyed before a second store is created, so only one store instance
		// reads the saved state.
		UnityEngine.Object.Destroy(root);
		root = Root();
		store = NewStore(root);
		// Activating and advancing one frame is the same start-up step the tests use before
		// asserting on loaded state.
		root.SetActive(true);
		Host.Frame(0.02f);
	}

	protected static SpecialOfferTime Window(int _start, int _end)
	{
		return new SpecialOfferTime { hoursStart = _start, hoursEnd = _end };
	}

	protected static IapItem Item(string _id, int _sub, IapType _type, string _sku, Action<IapItem> _setup)
	{
		// A null sku becomes an empty string. Items without a sku are therefore not offered to
		// billing.
		var item = new IapItem { id = _id, subCategory = _sub, type = _type, locaIdTitle = "NEWS_HEADER", locaIdDescription = string.Empty, sku = new SkuData { skuGoogle = _sku ?? string.Empty }, contents = new Contents() };
		_setup(item);
		return item;
	}

	protected static IapCategory Category(string _id, IapCategoryType _style, int _priority, params IapItem[] _items)
	{
		// Both categories always carry sub-categories 0 and 1, matching the _sub values Item is
		// given.
		return new IapCategory { id = _id, style = _style, priority = _priority, locaIdTitle = "NEWS_HEADER", items = _items, specialButtons = new string[0],
			subCategories = new[] { new IapSubCategory { id = 0, locaID = "PARENTAL_CONFIRM" }, new IapSubCategory { id = 1, locaID = "PARENTAL_CONFIRM" } } };
	}

	protected IapItem Find(string _id)
	{
		return IngameStore.GetItem(_id, false);
	}

	protected static string Saved()
	{
		// The raw save string. The asserts read it as semicolon-separated fields.
		return PlayerPrefs.GetString(IngameStore.savekey);
	}

	/// <summary>
	/// The store's popup with its buttons and message, as IngameStoreUI holds it.
	/// </summary>
	protected static IngameStorePopup Popup(GameObject _parent)
	{
		// The popup's animator, buttons and message text are assigned by hand, since the popup
		// reads them from its fields.
		GameObject go = Child(_parent, "popup", typeof(RectTransform), typeof(Animator), typeof(IngameStorePopup));
		var popup = go.GetComponent<IngameStorePopup>();
		popup.animator = go.GetComponent<Animator>();
		popup.btnYes = Child(go, "yes", typeof(RectTransform));
		popup.btnNo = Child(go, "no", typeof(RectTransform));
		popup.btnOK = Child(go, "ok", typeof(RectTransform));
		popup.message = Child(go, "message", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		return popup;
	}
}
