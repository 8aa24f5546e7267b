/*
 * Drives the in-game store screens, built by hand on the store from StoreTest. The constructor
 * creates the UI with its animator, popup and background, three pages for the overview, standard
 * and currency styles, and a studio set with id 3 for previews. Each page gets a scroll page with
 * a fixed number of slots, a navigation bar and an entry template, linked through Set because
 * those fields are private. Tests open the store by activating the root for one frame, call the
 * static IngameStoreUI entry points and check the animator's mode, the slot entries and the buy
 * button states.
 */
using System.Collections.Generic;
using System.Linq;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreScreenTests : StoreTest
{
	readonly IngameStoreUI ui;
	readonly Animator animator;
	readonly IngameStorePopup popup;
	readonly IngameStoreBackground background;
	/// <summary>
	/// Per page style: the page, its navigation bar and the number of entries it shows at once.
	/// </summary>
	readonly Dictionary<IapCategoryType, (IngameStorePage page, ScrollNavigationBar nav, int slots)> pages = new Dictionary<IapCategoryType, (IngameStorePage, ScrollNavigationBar, int)>();
	/// <summary>
	/// Set when the standard page is built, the only page given a selection panel.
	/// </summary>
	IngameStoreSelection selection;
	readonly Camera studioCamera;

	public StoreScreenTests()
	{
		GameObject go = Child(root, "ui", typeof(RectTransform), typeof(Animator), typeof(IngameStoreUI));
		ui = go.GetComponent<IngameStoreUI>();
		ui.animator = animator = go.GetComponent<Animator>();
		ui.btnRestore = Obj(go, "restore");
		ui.popup = popup = Popup(go);
		ui.background = background = Child(go, "background", typeof(RectTransform), typeof(Image), typeof(IngameStoreBackground)).GetComponent<IngameStoreBackground>();
		// The overview shows three entries at a time, the standard page two with a selection
		// panel, and the currency page two.
		Page(go, IapCategoryType.overview, 3, false);
		Page(go, IapCategoryType.standard, 2, true);
		Page(go, IapCategoryType.currency, 2, false);

		GameObject set = Child(Child(root, "studio", typeof(StoreStudio)), "set", typeof(StoreStudioSet));
		studioCamera = Add<Camera>(set, "camera");
		studioCamera.targetTexture = new RenderTexture(64, 64, 16);
		// Id 3 is the set that items with studioSet 3 preview in.
		Set(set.GetComponent<StoreStudioSet>(), "__id", 3);
		Set(set.GetComponent<StoreStudioSet>(), "cam", studioCamera);
		Set(set.GetComponent<StoreStudioSet>(), "position", Obj(set, "position"));
	}

	static T Add<T>(GameObject _parent, string _name) where T : Component
	{
		return Child(_parent, _name, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	static GameObject Obj(GameObject _parent, string _name)
	{
		return Child(_parent, _name, typeof(RectTransform));
	}

	static Sprite Blank()
	{
		return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
	}

	void Page(GameObject _ui, IapCategoryType _style, int _slots, bool _withSelection)
	{
		GameObject go = Child(_ui, _style.ToString(), typeof(RectTransform), typeof(IngameStorePage), typeof(ScrollablePage));
		var page = go.GetComponent<IngameStorePage>();
		page.style = _style;
		page.scrollablePage = go.GetComponent<ScrollablePage>();
		page.title = Add<Text>(go, "title");
		page.btnOverview = Obj(go, "overview");
		page.prefabTab = Tab(Obj(go, "tabs"));
		Add<IngameStoreSpecialButton>(go, "sale").id = "sale";
		Add<IngameStoreSpecialButton>(go, "gift").id = "gift";
		if (_withSelection)
			page.selection = selection = Selection(go);

		// The viewport is 300 wide and entries 100, and slot i sits at i times 110, so the slots
		// lie side by side in one row.
		GameObject viewport = Obj(go, "viewport");
		((RectTransform)viewport.transform).sizeDelta = new Vector2(300, 100);
		GameObject content = Obj(viewport, "content");
		GameObject entry = Entry(content);
		var slots = new RectTransform[_slots];
		for (int i = 0; i < _slots; i++)
		{
			slots[i] = (RectTransform)Obj(content, "slot").transform;
			slots[i].anchoredPosition = new Vector2(i * 110, 0);
		}
		var nav = Add<ScrollNavigationBar>(go, "nav");
		nav.btnPrev = Obj(nav.gameObject, "prev");
		nav.btnNext = Obj(nav.gameObject, "next");
		nav.indicator = Add<Image>(nav.gameObject, "dot").gameObject;
		nav.spriteActive = Blank();
		nav.spriteInactive = Blank();
		var scrollRect = Add<ScrollRect>(go, "scroll");
		scrollRect.content = (RectTransform)content.transform;
		Set(page.scrollablePage, "transViewport", viewport.transform);
		Set(page.scrollablePage, "transContent", content.transform);
		Set(page.scrollablePage, "scrollRect", scrollRect);
		Set(page.scrollablePage, "navigationBar", nav);
		// Private scroll page fields are filled by reflection: one row, the entry template and the
		// slot placeholders.
		Set(page.scrollablePage, "numRows", 1);
		Set(page.scrollablePage, "prefab", entry.transform);
		Set(page.scrollablePage, "placeholders", slots);
		pages[_style] = (page, nav, _slots);
	}

	/// <summary>
	/// An entry template with every indicator and text an entry may toggle.
	/// </summary>
	static GameObject Entry(GameObject _parent)
	{
		var entry = Add<IngameStoreEntry>(_parent, "entry");
		GameObject go = entry.gameObject;
		((RectTransform)go.transform).sizeDelta = new Vector2(100, 100);
		entry.txtTitle = Add<Text>(go, "title");
		entry.objNotifier = Obj(go, "notifier");
		entry.txtNotifier = Add<Text>(entry.objNotifier, "count");
		entry.bgSelected = Obj(go, "selected");
		entry.indicatorPurchased = Obj(go, "purchased");
		entry.indicatorTemporary = Obj(go, "temporary");
		entry.contentCoins = Obj(go, "coins");
		entry.txtContentCoins = Add<Text>(entry.contentCoins, "text");
		entry.contentDiamonds = Obj(go, "diamonds");
		entry.txtContentDiamonds = Add<Text>(entry.contentDiamonds, "text");
		return go;
	}

	static GameObject Tab(GameObject _parent)
	{
		var tab = Add<IngameStoreTab>(_parent, "tab");
		tab.notifierObj = Obj(tab.gameObject, "notifier");
		tab.txtNotifier = Add<Text>(tab.notifierObj, "count");
		tab.txtLabelActive = Add<Text>(tab.gameObject, "label");
		tab.txtLabelSelected = Add<Text>(tab.gameObject, "labelSelected");
		tab.objActive = Obj(tab.gameObject, "active");
		tab.objSelected = Obj(tab.gameObject, "selected");
		return tab.gameObject;
	}

	static IngameStoreSelection Selection(GameObject _parent)
	{
		var selection = Add<IngameStoreSelection>(_parent, "selection");
		GameObject go = selection.gameObject;
		selection.transformMask = (RectTransform)Obj(go, "mask").transform;
		selection.transformMask.sizeDelta = new Vector2(200, 120);
		selection.renderImage = Add<RawImage>(go, "render");
		selection.screenshot = Add<Image>(go, "screenshot");
		selection.indicatorPurchased = Obj(go, "purchased");
		selection.countdown = Obj(go, "countdown");
		selection.textCountdown = Add<Text>(selection.countdown, "text");
		selection.textStandard = Add<Text>(go, "standard");
		selection.textWithCountdown = Add<Text>(go, "withCountdown");
		selection.btnBuy1 = Button(go, "buy1");
		selection.btnBuy2 = Button(go, "buy2");
		return selection;
	}

	static IngameStoreButton Button(GameObject _parent, string _name)
	{
		var button = Add<IngameStoreButton>(_parent, _name);
		button.varMoney = Variant(button.gameObject, "money");
		button.varCoins = Variant(button.gameObject, "coins");
		button.varDiamonds = Variant(button.gameObject, "diamonds");
		return button;
	}

	/// <summary>
	/// Each variant has one child per state, and State reads which of them are active.
	/// </summary>
	static IngameStoreButtonVariant Variant(GameObject _parent, string _name)
	{
		var variant = Add<IngameStoreButtonVariant>(_parent, _name);
		variant.objNormal = Add<Text>(variant.gameObject, "normal").gameObject;
		variant.objLocked = Add<Text>(variant.gameObject, "locked").gameObject;
		variant.objBusy = Add<Text>(variant.gameObject, "busy").gameObject;
		variant.objTooExpensive = Add<Text>(variant.gameObject, "tooExpensive").gameObject;
		variant.objOffline = Obj(variant.gameObject, "offline");
		return variant;
	}

	/// <summary>
	/// The states that the variant shows, or "hidden".
	/// </summary>
	static string State(IngameStoreButtonVariant _variant)
	{
		// Joins the names of the active state children with commas; an inactive variant gives
		// hidden, and normal means only the normal child is on.
		var states = new[] { _variant.objNormal, _variant.objLocked, _variant.objBusy, _variant.objTooExpensive, _variant.objOffline };
		return _variant.gameObject.activeSelf ? string.Join(",", states.Where(o => o.activeSelf).Select(o => o.name)) : "hidden";
	}

	/// <summary>
	/// Activating the root and running one frame lets the store components start.
	/// </summary>
	void Open()
	{
		root.SetActive(true);
		Host.Frame(0.02f);
	}

	/// <summary>
	/// The entry in a slot of the page shown, named after its place in the page buffer.
	/// </summary>
	IngameStoreEntry Shown(IapCategoryType _style, int _slot)
	{
		// The shown page starts one page of slots into the buffer, so on the standard page with
		// two slots, slot 1 is the entry named 03.
		string name = (pages[_style].slots + _slot).ToString("00");
		return pages[_style].page.GetComponentsInChildren<IngameStoreEntry>(true).First(e => e.name == name);
	}

	IngameStoreTab[] Tabs()
	{
		// Active tabs of the standard page, in order.
		return pages[IapCategoryType.standard].page.GetComponentsInChildren<IngameStoreTab>(false).Where(t => t.gameObject.activeSelf).ToArray();
	}

	[Fact]
	public void OverviewListsTheVisibleCategories()
	{
		// Adds a hidden category with one item, which the overview must not list.
		store.categories = store.categories.Append(Category("secret", IapCategoryType.hidden, 9, Item("x", 0, IapType.standard, null, i => i.priceCoins = 1))).ToArray();
		Open();
		IngameStoreUI.ShowOverview();

		// Mode 1 is the overview, and it switches the background image on.
		Assert.Equal(1, animator.GetInteger("mode"));
		Assert.True(background.GetComponent<Image>().enabled);
		IngameStoreEntry shop = Shown(IapCategoryType.overview, 0), currencies = Shown(IapCategoryType.overview, 1);
		Assert.Equal("shop", shop.category.id);
		Assert.Equal("currencies", currencies.category.id);
		// Only two categories are visible, so the third slot is inactive; the shop's notifier
		// counts 3.
		Assert.False(Shown(IapCategoryType.overview, 2).gameObject.activeSelf);
		Assert.Equal("3", shop.txtNotifier.text);
		Assert.True(currencies.objNotifier.activeSelf);
		Assert.False(shop.indicatorTemporary.activeSelf);
		// Once the special offer timer has run a frame, reopening the overview turns on the shop's
		// temporary indicator.
		IngameStore.StartSpecialOfferTimer();
		Host.Frame(0.02f);
		IngameStoreUI.ShowOverview();
		Assert.True(Shown(IapCategoryType.overview, 0).indicatorTemporary.activeSelf);

		// Clicking the currency category shows mode 4, the currency page.
		currencies.OnClick();
		Assert.Equal(4, animator.GetInteger("mode"));
		Assert.Equal("coinpack", Shown(IapCategoryType.currency, 0).item.id);
	}

	[Fact]
	public void CategoryListsItemsInTabsAndPages()
	{
		// The shop category gets the sale special button, reversed subcategories and three extra
		// one-coin items, and the hat is marked owned.
		IapCategory category = store.categories[1];
		category.specialButtons = new[] { "sale" };
		category.subCategories = category.subCategories.Reverse().ToArray();
		category.items = category.items.Concat(new[] { "a", "b", "c" }.Select(id => Item(id, 0, IapType.standard, null, i => i.priceCoins = 1))).ToArray();
		owned["hat"] = 1;
		Open();
		// Tab 1 is opened in mode 2; its first two slots hold cape and hat, and its notifier
		// counts 3 while the other tab shows none.
		IngameStoreUI.ShowCategory("shop", 1, true);
		(IngameStorePage page, ScrollNavigationBar nav, int slots) = pages[IapCategoryType.standard];

		Assert.Equal(2, animator.GetInteger("mode"));
		Assert.Equal("cape", Shown(IapCategoryType.standard, 0).item.id);
		Assert.Equal("hat", Shown(IapCategoryType.standard, 1).item.id);
		Assert.Equal(2, Tabs().Length);
		Assert.True(Tabs()[1].objSelected.activeSelf);
		Assert.Equal("3", Tabs()[1].txtNotifier.text);
		Assert.False(Tabs()[0].objSelected.activeSelf);
		Assert.False(Tabs()[0].notifierObj.activeSelf);
		Assert.Equal(new[] { "sale" }, page.GetComponentsInChildren<IngameStoreSpecialButton>(true).Where(b => b.gameObject.activeSelf).Select(b => b.id));
		Assert.True(page.btnOverview.activeSelf);

		Image[] Dots() => nav.GetComponentsInChildren<Image>(false).Where(i => i.gameObject.activeSelf).ToArray();
		// The last page holds only one entry, so five items fill three pages of two and three dots
		// appear.
		Assert.Equal(3, Dots().Length);
		Assert.Same(nav.spriteActive, Dots()[0].sprite);
		// Turning the page moves the active dot, and the tab's notifier drops from 3 to 1.
		page.scrollablePage.OnNextPage();
		Assert.Same(nav.spriteActive, Dots()[1].sprite);
		Assert.Same(nav.spriteInactive, Dots()[0].sprite);
		Assert.True(Tabs()[1].objSelected.activeSelf);
		Assert.Equal("1", Tabs()[1].txtNotifier.text);
		// Two steps back from page two wrap round to the last page, which holds one entry.
		page.scrollablePage.OnPreviousPage();
		page.scrollablePage.OnPreviousPage();
		Assert.Same(nav.spriteActive, Dots()[2].sprite);
		Assert.True(Shown(IapCategoryType.standard, 0).gameObject.activeSelf);
		Assert.False(Shown(IapCategoryType.standard, 1).gameObject.activeSelf);
		ScrollRect scroll = page.GetComponentInChildren<ScrollRect>();
		// After a drag ends, the scroll position is applied on the next frame, which is expected
		// to select the first dot again.
		page.scrollablePage.OnDragEnd(null);
		scroll.normalizedPosition = new Vector2(1, 0);
		page.scrollablePage.OnScrollChanged(scroll.normalizedPosition);
		Host.Frame(0.02f);
		Assert.Same(nav.spriteActive, Dots()[0].sprite);

		// OnTab(0) shows the other subcategory, which holds only the offer; ShowCategory with -1
		// keeps that tab.
		IngameStoreUI.OnTab(0);
		Assert.Equal("offer", Shown(IapCategoryType.standard, 0).item.id);
		Assert.False(Shown(IapCategoryType.standard, 1).gameObject.activeSelf);
		Assert.True(Tabs()[0].objSelected.activeSelf);
		IngameStoreUI.ShowCategory("shop", -1, true);
		Assert.Equal("offer", Shown(IapCategoryType.standard, 0).item.id);
		Assert.True(Tabs()[0].objSelected.activeSelf);
	}

	[Fact]
	public void SelectionShowsTheItemAndItsBuyButtons()
	{
		// The hat gets a preview in studio set 3 and a description, the cape a screenshot, and the
		// offer a special offer window and a Google sku priced through the billing host.
		IapCategory category = store.categories[1];
		category.items[0].previewPrefab = new GameObject("hat model");
		category.items[0].studioSet = 3;
		category.items[0].locaIdDescription = "PARENTAL_CONFIRM";
		category.items[1].screenshot = Blank();
		category.items[3].specialOfferTimes = new[] { Window(0, 30) };
		category.items[3].sku.skuGoogle = "sku.offer";
		BillingHost.SetDetails("offer", "Offer", "1,99 €", 1.99m, "EUR");
		// A saved store state is seeded in PlayerPrefs before the store opens.
		PlayerPrefs.SetString(IngameStore.savekey, "1;60;0;;;");
		Open();
		IngameStore.StartSpecialOfferTimer();
		Host.Frame(0.02f);
		IngameStoreUI.ShowCategory("shop", 0, true);

		// Tab 0 selects the cape: its screenshot is sized 200 by 200 to the mask's width, buy1 is
		// hidden, and the diamond price on buy2 is too expensive.
		Assert.Equal("cape", selection.item.id);
		Assert.True(selection.screenshot.gameObject.activeSelf);
		Assert.Equal(new Vector2(200, 200), selection.screenshot.rectTransform.sizeDelta);
		Assert.False(selection.btnBuy1.gameObject.activeSelf);
		Assert.Equal("tooExpensive", State(selection.btnBuy2.varDiamonds));
		Assert.Equal("hidden", State(selection.btnBuy2.varCoins));
		// Tapping a too-expensive price switches to the currency page, mode 4.
		selection.btnBuy2.OnClickTooExpensiv();
		Assert.Equal(4, animator.GetInteger("mode"));

		IngameStoreUI.ShowCategory("shop", 0, true);
		// The hat renders through the studio camera's texture; buying it for coins through the
		// confirm popup leaves 10 coins, and its purchased indicator shows only after a frame.
		Shown(IapCategoryType.standard, 1).OnClick();
		Assert.Equal("hat", selection.item.id);
		Assert.True(selection.renderImage.gameObject.activeSelf);
		Assert.Same(studioCamera.targetTexture, selection.renderImage.texture);
		Assert.Equal("Continue", selection.textStandard.text);
		Assert.False(selection.countdown.activeSelf);
		Assert.Equal("normal", State(selection.btnBuy2.varCoins));
		selection.btnBuy2.OnClick();
		popup.OnClick("yes");
		Assert.Equal(10, IngameStore.coins);
		Assert.False(selection.indicatorPurchased.activeSelf);
		Host.Frame(0.02f);
		Shown(IapCategoryType.standard, 1).OnClick();
		Assert.True(selection.indicatorPurchased.activeSelf);
		Assert.Equal("hidden", State(selection.btnBuy2.varCoins));

		// The offer shows its countdown and the money price from the billing details; after it is
		// bought for coins, 0 are left and the coin price turns too expensive.
		IngameStoreUI.OnTab(1);
		Assert.Equal("offer", selection.item.id);
		Assert.True(selection.textWithCountdown.gameObject.activeSelf);
		Assert.StartsWith("29:59:", selection.textCountdown.text);
		Assert.Equal("1,99 €", selection.btnBuy1.varMoney.objNormal.GetComponent<Text>().text);
		Assert.Equal("normal", State(selection.btnBuy1.varMoney));
		Assert.Equal("normal", State(selection.btnBuy2.varCoins));
		selection.btnBuy2.OnClick();
		popup.OnClick("yes");
		Host.Frame(0.02f);
		Assert.Equal(0, IngameStore.coins);
		Assert.Equal("tooExpensive", State(selection.btnBuy2.varCoins));

		// Offline, the money variant shows offline while the coin state stays, and tapping it
		// shows the offline text from the table.
		Host.internetReachability = NetworkReachability.NotReachable;
		Host.Frame(0.02f);
		Assert.Equal("offline", State(selection.btnBuy1.varMoney));
		Assert.Equal("tooExpensive", State(selection.btnBuy2.varCoins));
		selection.btnBuy1.OnClickOffline();
		Assert.Equal("The store needs an internet connection.", popup.message.text);
		Host.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		// A money purchase shows busy for one frame, then normal again.
		selection.btnBuy1.OnClick();
		Host.Frame(0.02f);
		Assert.Equal("busy", State(selection.btnBuy1.varMoney));
		Host.Frame(0.02f);
		Assert.Equal("normal", State(selection.btnBuy1.varMoney));

		// A locked item shows locked on its money button.
		category.items[3].locked = true;
		selection.SetItem(category.items[3]);
		Assert.Equal("locked", State(selection.btnBuy1.varMoney));
	}

	[Fact]
	public void ButtonsCloseAndSwitchScreens()
	{
		Open();
		int closed = 0;
		IngameStore.OnStoreClose = () => closed++;
		IngameStoreUI.ShowOverview();
		Run(1);
		popup.Show("hello", null);

		// The first close only hides the open popup; the second leaves the store in mode -1, calls
		// OnStoreClose once and saves the store state.
		ui.OnClick("close");
		Assert.False(popup.show);
		Assert.Equal(1, animator.GetInteger("mode"));
		Assert.Equal(0, closed);
		ui.OnClick("close");
		Assert.Equal(-1, animator.GetInteger("mode"));
		Assert.Equal(1, closed);
		Assert.True(PlayerPrefs.HasKey(IngameStore.savekey));

		ui.OnClick("overview");
		Assert.Equal(1, animator.GetInteger("mode"));
		// Low coins open the currency page without its overview button.
		IngameStoreUI.OnCurrencyLow(CurrencyType.coins);
		Assert.Equal(4, animator.GetInteger("mode"));
		Assert.False(pages[IapCategoryType.currency].page.btnOverview.activeSelf);

		// The animator's hidden state turns the background image off once time has run.
		new OnAnimatorStateReached { visible = false }.OnStateEnter(animator, new AnimatorStateInfo(), 0);
		Run(1);
		Assert.False(background.GetComponent<Image>().enabled);

		IngameStoreUI.ShowCategory("shop", 0, true);
		// Buying the cape for diamonds with 5 diamonds marks it purchased after the next frame.
		IngameStore.SetDiamonds(5, false);
		IngameStore.OnBuy("cape", CurrencyType.diamonds);
		Assert.False(Shown(IapCategoryType.standard, 0).indicatorPurchased.activeSelf);
		Host.Frame(0.02f);
		Assert.True(Shown(IapCategoryType.standard, 0).indicatorPurchased.activeSelf);
	}
}
