/*
 * Builds and runs the game scene in one process. The builders Add, AddText, Target and Item create
 * and wire each object, all under one root that stays inactive until every field is set. The
 * start-up calls come after the root is activated. Host.Frame then sends Start to each live
 * component not yet started, beginning with the first of the 180 frames. The owned dictionary is
 * shared state: the OnPurchase handler fills it, and the item-data callback and the final product
 * listing read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarvoMex;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Does what the engine does for the game: sets the device up, builds the objects that the scene
/// holds, makes the game's start-up calls and runs three seconds of frames.
/// </summary>
public static class Program
{
	const string fontSetID = "default";

	/// <summary>
	/// Builds a child of _parent. Only RectTransform is passed to the GameObject constructor, where
	/// it takes the place of the plain Transform. The other types are added after parenting, in the
	/// order given. SetParent with false keeps the new object's local values, so it starts at the
	/// parent's own position.
	/// </summary>
	static GameObject Add(GameObject _parent, string _name, params Type[] _components)
	{
		var go = new GameObject(_name, Array.FindAll(_components, t => t == typeof(RectTransform)));
		go.transform.SetParent(_parent.transform, false);
		foreach (Type type in _components)
		{
			if (type != typeof(RectTransform))
				go.AddComponent(type);
		}
		return go;
	}

	/// <summary>
	/// Gives a UI object with a RectTransform, a Text and T. For T = Text that is the label itself;
	/// for LocaText or VersionText it is the script that drives the Text beside it.
	/// </summary>
	static T AddText<T>(GameObject _parent, string _name) where T : Component
	{
		return Add(_parent, _name, typeof(RectTransform), typeof(Text), typeof(T)).GetComponent<T>();
	}

	static CameraTarget Target(GameObject _parent, string _name, CameraTargetType _type, Vector3 _position, Vector3 _euler, float _fov)
	{
		GameObject go = Add(_parent, _name, typeof(Camera), typeof(CameraTarget));
		go.transform.position = _position;
		go.transform.eulerAngles = _euler;
		go.GetComponent<Camera>().fieldOfView = _fov;
		// The target's kind is held in CameraTarget's non-public instance field __type and is
		// written by reflection. If no such field exists, GetField returns null and SetValue then
		// throws NullReferenceException.
		typeof(CameraTarget).GetField("__type", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(go.GetComponent<CameraTarget>(), _type);
		return go.GetComponent<CameraTarget>();
	}

	static IapItem Item(string _id, string _title, IapType _type, string _sku, int _coins, int _diamonds)
	{
		// Every item gets an empty description key, a Google sku only and empty contents for the
		// caller to fill. _coins and _diamonds are the in-game prices, e.g. 50 and 0 for the hat,
		// 0 and 5 for the cape.
		return new IapItem { id = _id, locaIdTitle = _title, locaIdDescription = string.Empty, type = _type, priceCoins = _coins, priceDiamonds = _diamonds,
			sku = new SkuData { skuGoogle = _sku }, contents = new Contents() };
	}

	public static void Main()
	{
		// The device.
		Host.persistentDataPath = Directory.CreateTempSubdirectory("game-data").FullName;
		Host.dataPath = Host.persistentDataPath;
		Host.version = "1.0.0";
		Host.screenWidth = 1920;
		Host.screenHeight = 1080;
		Console.WriteLine("Example: data folder " + Host.persistentDataPath);

		// The language table and its characters.
		string top = AppContext.BaseDirectory;
		// Climbs from the program folder until src/Loca/en.xml exists. The first step only drops
		// BaseDirectory's trailing separator, e.g. /r/bin/ becomes /r/bin, and each later step
		// goes up one folder. Past the root, GetDirectoryName returns null and Path.Combine throws
		// ArgumentNullException.
		while (!File.Exists(Path.Combine(top, "src", "Loca", "en.xml")))
			top = Path.GetDirectoryName(top);
		ILocaManager.Instance().Load(Path.Combine(top, "src", "Loca", "en.xml"));
		FontManager.SetLocaChars(ILocaManager.Instance().GetUsedCharacterSet(), fontSetID);

		// The game's callbacks, and the store console's prices.
		var owned = new Dictionary<string, int>();
		// Counts purchases per item id: a first buy of coins100 stores 1, a second stores 2.
		IngameStore.OnPurchase += (id, sku, currency, price) => owned[id] = owned.TryGetValue(id, out int n) ? n + 1 : 1;
		// TryGetValue sets _purchased to 0 for ids never bought; coins100 gets a maximum of -1 and
		// every other id gets 1.
		IngameStore.itemDataCallback = (string _id, out int _purchased, out int _max) =>
		{
			owned.TryGetValue(_id, out _purchased);
			_max = _id == "coins100" ? -1 : 1;
		};
		IngameStore.LocaCallback = LocaManager.GetString;
		// Only the two items sold for money get console details. ConfigurationBuilder.AddProduct
		// copies them in when billing is configured, so they must be set before then.
		BillingHost.SetDetails("coins100", "100 coins", "$0.99", 0.99m, "USD");
		BillingHost.SetDetails("bundle", "Hat and cape", "$1.99", 1.99m, "USD");

		// The scene.
		var root = new GameObject("scene");
		root.SetActive(false);

		Add(root, "fonts", typeof(FontManager)).GetComponent<FontManager>().fontsets = new[]
		{
			new FontSet { id = fontSetID, fontStd = new Font("Standard"), fontBold = new Font("Bold"), fontCounter = new Font("Counter"), fontButton = new Font("Button") }
		};

		GameObject optionsObject = Add(root, "options", typeof(OptionsMenu));
		OptionsMenuUI optionsUI = Add(optionsObject, "ui", typeof(OptionsMenuUI)).GetComponent<OptionsMenuUI>();
		optionsObject.GetComponent<OptionsMenu>().ui = optionsUI;
		optionsUI.objStartButton = Add(optionsObject, "start button", typeof(RectTransform));
		optionsUI.objVersion = Add(optionsObject, "version", typeof(RectTransform), typeof(Text));

		GameObject rigObject = Add(root, "rig", typeof(CamInterface));
		GameObject cameraObject = Add(rigObject, "camera", typeof(Camera));
		// Only this camera is tagged MainCamera, so Camera.main picks it and not the cameras that
		// Target adds to each camera target.
		cameraObject.tag = "MainCamera";
		CamInterface rig = rigObject.GetComponent<CamInterface>();
		rig.cam = cameraObject.GetComponent<Camera>();
		rig.type = CamType.map;
		CameraTarget menu = Target(root, "menu target", CameraTargetType.menu, new Vector3(0, 5, -10), new Vector3(20, 0, 0), 50);
		CameraTarget start = Target(root, "start target", CameraTargetType.start, new Vector3(0, 15, -20), new Vector3(40, 0, 0), 60);
		CamControl camControl = Add(root, "cam control", typeof(CamControl)).GetComponent<CamControl>();
		camControl.cam = rig;
		camControl.standardTargets = new[] { menu, start };
		Add(root, "input", typeof(SceneInput));

		GameObject house = Add(root, "house", typeof(BoxCollider), typeof(IClickable), typeof(ClickableCamTarget));
		// The clickable layer is where SceneInput's raycasts look, and the BoxCollider gives them
		// a shape to hit.
		house.layer = ClickableManager.layerClickable;
		house.transform.position = new Vector3(0, 0, 10);
		// The target is placed in world space after the house has moved: world (0, 2, 4), with the
		// house at (0, 0, 10), is local (0, 2, -6).
		house.GetComponent<ClickableCamTarget>().camTarget = Target(house, "house target", CameraTargetType.menu, new Vector3(0, 2, 4), Vector3.zero, 40);

		IngameStore store = Add(root, "store", typeof(IngameStore)).GetComponent<IngameStore>();
		IapItem bundle = Item("bundle", "STORE_BUNDLE", IapType.bundle, "sku.bundle", 0, 0);
		bundle.contents.ids = new[] { "hat", "cape" };
		IapItem coins = Item("coins100", "STORE_COINS", IapType.currency, "sku.coins100", 0, 0);
		coins.contents.coins = 100;
		coins.consumable = true;
		store.categories = new[]
		{
			new IapCategory { id = "currencies", locaIdTitle = "STORE_COINS", style = IapCategoryType.currency, subCategories = new IapSubCategory[0], specialButtons = new string[0], items = new[] { coins } },
			new IapCategory { id = "shop", locaIdTitle = "STORE_HAT", style = IapCategoryType.standard, subCategories = new IapSubCategory[0], specialButtons = new string[0],
				items = new[] { Item("hat", "STORE_HAT", IapType.standard, string.Empty, 50, 0), Item("cape", "STORE_CAPE", IapType.standard, string.Empty, 0, 5), bundle } }
		};

		GameObject promo = Add(root, "crosspromo", typeof(RectTransform), typeof(CrossPromo.CrossPromo), typeof(CrossPromo.CrossPromoUI), typeof(Animator), typeof(CrossPromoWrapper));
		var promoUI = promo.GetComponent<CrossPromo.CrossPromoUI>();
		promo.GetComponent<CrossPromo.CrossPromo>().ui = promoUI;
		promoUI.animator = promo.GetComponent<Animator>();
		promoUI.textTitleBanner = AddText<Text>(promo, "title");
		promoUI.objBtnFacebook = Add(promo, "facebook", typeof(RectTransform));
		promoUI.objBtnExit = Add(promo, "exit", typeof(RectTransform));
		promoUI.bannerGroup = Add(promo, "banners", typeof(RectTransform)).transform;
		// The banner template is a child of the panel, not of bannerGroup, so it is not counted in
		// the bannerGroup.childCount printed at the end.
		GameObject banner = Add(promo, "banner", typeof(RectTransform), typeof(CrossPromoBanner));
		banner.GetComponent<CrossPromoBanner>().imgBanner = Add(banner, "image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		promoUI.bannerPrefab = banner;
		GameObject parental = Add(promo, "parental popup", typeof(RectTransform), typeof(CrossPromo.CrossPromoPopup));
		promoUI.popup = parental.GetComponent<CrossPromo.CrossPromoPopup>();
		promoUI.popup.textParentPopup = AddText<Text>(parental, "text");
		promoUI.popup.textParentButton = AddText<Text>(parental, "button");
		promoUI.popup.textCounter = AddText<Text>(parental, "counter");
		var wrapper = promo.GetComponent<CrossPromoWrapper>();
		wrapper.configs = new[] { new CrossPromoWrapper.PlatformConfig { id = "google", platform = CrossPromo.PlatformID.google, appID = "gp1337" } };
		wrapper.serverURL = "http://127.0.0.1:8765/";

		Add(root, "ads", typeof(IronSourceWrapper)).GetComponent<IronSourceWrapper>().keyGoogle = "example-app-key";

		LocaText title = AddText<LocaText>(root, "title");
		title.id = "MENU_TITLE";
		title.fontType = FontType.bold;
		AddText<VersionText>(root, "version");

		root.SetActive(true);

		// The game's start-up calls.
		Options.Init();
		OptionsMenu.Init(() => Console.WriteLine("Example: start button pressed"));
		OptionsMenu.SetState(OptionsMenu.State.start);
		wrapper.Init();

		// 180 frames of 1/60 s each bring Time.time to about 3 s, and Host.Frame runs FixedUpdate
		// once per whole fixed step in that time.
		for (int frame = 0; frame < 180; frame++)
			Host.Frame(1 / 60f);

		Console.WriteLine();
		Console.WriteLine("Example: locale " + LocaManager.activeLocale + ", title \"" + title.GetComponent<Text>().text + "\"");
		Console.WriteLine("Example: camera at " + rig.transform.position + ", at its target: " + CamControl.IsAtTarget());
		Console.WriteLine("Example: " + IngameStore.coins + " coins, " + IngameStore.diamonds + " diamonds");
		for (int c = 0; c < IngameStore.GetCategoryCount(); c++)
		{
			foreach (IapItem item in IngameStore.GetCategory(c).items)
			{
				string price = item.isPurchasableForMoney ? item.price : item.firstCurrencyString + " " + item.firstCurrencyType;
				Console.WriteLine("Example: product " + item.id + " \"" + item.title + "\" " + price + (owned.ContainsKey(item.id) ? " (owned)" : ""));
			}
		}
		// Counts every file directly in the data folder, sub-folders excluded, less one: four
		// files give 3, and an empty folder gives -1.
		int downloaded = Directory.GetFiles(Host.persistentDataPath).Length - 1;
		Console.WriteLine("Example: " + downloaded + " promotion banners downloaded, " + promoUI.bannerGroup.childCount + " shown in the panel");
	}
}
