/*
 * Runs the cross promotion against a small HTTP server on the loopback address. The constructor
 * starts an HttpListener on a free port and a background thread that serves the byte arrays in
 * files and records every requested path, so tests can both supply promotion lists and count
 * fetches. CrossPromo keeps its state in statics, so the constructor clears its initialized flag
 * and banner-count callback. It then builds a fresh scene with the panel, banner prefab and
 * parental popup wired up. Tests write a language list with List, call Init, then run the host
 * long enough for the downloads to finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CrossPromo;
using GarvoMex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PlatformID = CrossPromo.PlatformID;
using PromoOptions = CrossPromo.Options;

/// <summary>
/// CrossPromo and its panel as a scene holds them, against a promotion server on this machine.
/// </summary>
public class CrossPromoTests : SceneTest
{
	/// <summary>
	/// Served content keyed by request path without the leading slash.
	/// </summary>
	readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	/// <summary>
	/// Every path requested, in order; the server thread adds to it and the test thread counts it,
	/// both under a lock.
	/// </summary>
	readonly List<string> requests = new List<string>();
	readonly HttpListener server = new HttpListener();
	readonly string url;
	readonly GameObject root;
	readonly CrossPromoUI ui;
	readonly GameObject bannerGroup;

	public CrossPromoTests()
	{
		url = FreeAddress();
		server.Prefixes.Add(url);
		server.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		files["one.png"] = new Texture2D(8, 4).EncodeToPNG();
		files["two.png"] = new Texture2D(6, 6).EncodeToPNG();

		// Reflection resets the static initialized flag so that Init runs as if for the first time
		// in every test.
		typeof(CrossPromo.CrossPromo).GetProperty("initialized").SetValue(null, false);
		CrossPromo.CrossPromo.onNewBannerCountChanged = delegate { };
		root = Root();
		ui = Scene(root);
		bannerGroup = ui.bannerGroup.gameObject;
	}

	/// <summary>
	/// Binding to port 0 lets the system pick a free port, which is released and returned as an
	/// HTTP prefix; a later call gives an address where nothing listens.
	/// </summary>
	static string FreeAddress()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port + "/";
	}

	void Serve()
	{
		try
		{
			while (true)
			{
				// GetContext blocks until a request arrives; once Dispose closes the listener it
				// throws, and the empty catch ends the thread.
				HttpListenerContext context = server.GetContext();
				string path = context.Request.Url.AbsolutePath.TrimStart('/');
				lock (requests)
					requests.Add(path);
				// Unknown paths answer 404, which is how a missing language list reaches the
				// client.
				if (files.TryGetValue(path, out byte[] body))
					context.Response.OutputStream.Write(body, 0, body.Length);
				else
					context.Response.StatusCode = 404;
				context.Response.Close();
			}
		}
		catch (Exception)
		{
		}
	}

	public override void Dispose()
	{
		server.Close();
		base.Dispose();
	}

	int Requests(string _path)
	{
		lock (requests)
			return requests.Count(r => r == _path);
	}

	/// <summary>
	/// Stores a list under the name the client asks for, made of the app id, language and platform.
	/// It rewrites HOST/ to this server's address so the image links point here.
	/// </summary>
	void List(string _language, string _text)
	{
		files["gp1337_" + _language + "_googleplay.txt"] = System.Text.Encoding.UTF8.GetBytes(_text.Replace("HOST/", url));
	}

	static CrossPromoUI Scene(GameObject _root)
	{
		// Builds the panel as a scene would: CrossPromo, its UI and Animator share one object,
		// with the banner prefab and popup texts as children. The root is activated only at the
		// end, so the components start with every reference set.
		GameObject go = Child(_root, "crosspromo", typeof(RectTransform), typeof(CrossPromo.CrossPromo), typeof(CrossPromoUI), typeof(Animator));
		var ui = go.GetComponent<CrossPromoUI>();
		go.GetComponent<CrossPromo.CrossPromo>().ui = ui;
		ui.animator = go.GetComponent<Animator>();
		ui.textTitleBanner = Child(go, "title", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		ui.objBtnFacebook = Child(go, "facebook", typeof(RectTransform));
		ui.objBtnExit = Child(go, "exit", typeof(RectTransform));
		ui.bannerGroup = Child(go, "banners", typeof(RectTransform)).transform;
		GameObject banner = Child(go, "banner", typeof(RectTransform), typeof(CrossPromoBanner));
		banner.GetComponent<CrossPromoBanner>().imgBanner = Child(banner, "image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		ui.bannerPrefab = banner;
		GameObject popup = Child(go, "popup", typeof(RectTransform), typeof(CrossPromoPopup));
		ui.popup = popup.GetComponent<CrossPromoPopup>();
		ui.popup.textParentPopup = Child(popup, "text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		ui.popup.textParentButton = Child(popup, "button", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		ui.popup.textCounter = Child(popup, "counter", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		_root.SetActive(true);
		return ui;
	}

	/// <summary>
	/// Options for app id gp1337 on Google against the local server, with the save file in the test
	/// folder.
	/// </summary>
	PromoOptions Settings(string _language, bool _parental = false)
	{
		return new PromoOptions { platform = PlatformID.google, id = "gp1337", language = _language, parentalMode = _parental, serverURL = url,
			textTitleBanner = "More", textParentPopup = "Hold", textParentButton = "Go", urlFacebookBrowser = "https://facebook.example/page",
			pathSaveFile = Path.Combine(folder, "crosspromo.sav") };
	}

	/// <summary>
	/// Names of the active banners under the banner group, in order.
	/// </summary>
	string[] Banners()
	{
		return bannerGroup.GetComponentsInChildren<CrossPromoBanner>(false).Select(b => b.name).ToArray();
	}

	void InitWithTwoBanners(bool _parental = false)
	{
		List("en", "1|en\nhttps://one.example|HOST/one.png?1\nhttps://two.example|HOST/two.png?1");
		Assert.True(CrossPromo.CrossPromo.Init(Settings("en", _parental)));
		Run(0.5f);
	}

	[Fact]
	public void InitFetchesTheListWithFallbackAndKeepsTheBanners()
	{
		int newBanners = -1;
		CrossPromo.CrossPromo.onNewBannerCountChanged = n => newBanners = n;
		// The de list carries version 3 and three banners, one of them with a path that climbs out
		// of the server root; the number after ? in each image link is that banner's version.
		List("de", "3|de\nhttps://one.example|HOST/one.png?1\nhttps://bad.example|HOST/..\\bad.png?1\nhttps://two.example|HOST/two.png?2");
		Assert.True(CrossPromo.CrossPromo.Init(Settings("de-de")));
		Run(0.5f);

		// de-de is missing, so the client falls back to de and never reaches en; each image is
		// fetched once and the banner with .. in its path is dropped.
		Assert.Equal(1, Requests("gp1337_de-de_googleplay.txt"));
		Assert.Equal(1, Requests("gp1337_de_googleplay.txt"));
		Assert.Equal(0, Requests("gp1337_en_googleplay.txt"));
		Assert.Equal(1, Requests("one.png"));
		Assert.Equal(1, Requests("two.png"));
		// Banners are named after their image file as jpg, and on disk the banner version is
		// prefixed: one.png?1 becomes 1_one.jpg, which keeps its width of 8.
		Assert.Equal(new[] { "one.jpg", "two.jpg" }, Banners());
		Assert.Equal(2, newBanners);
		var saved = new Texture2D(2, 2);
		Assert.True(saved.LoadImage(File.ReadAllBytes(Path.Combine(folder, "1_one.jpg"))));
		Assert.Equal(8, saved.width);
		Assert.True(File.Exists(Path.Combine(folder, "2_two.jpg")));
		// The UTF-16 save file records the list version with the language that was asked for, not
		// the fallback.
		Assert.StartsWith("3|de-de\n", File.ReadAllText(Path.Combine(folder, "crosspromo.sav"), System.Text.Encoding.Unicode));

		// A new scene with a server address where nothing listens must still show the two banners
		// from the save file.
		UnityEngine.Object.Destroy(root);
		CrossPromoUI again = Scene(Root());
		PromoOptions gone = Settings("de-de");
		gone.serverURL = FreeAddress();
		Assert.True(CrossPromo.CrossPromo.Init(gone));
		Run(0.5f);
		Assert.Equal(new[] { "one.jpg", "two.jpg" }, again.bannerGroup.GetComponentsInChildren<CrossPromoBanner>(false).Select(b => b.name));

		// The same version 3 with a different banner leaves the banner count at two.
		List("de", "3|de\nhttps://three.example|HOST/three.png?1");
		CrossPromo.CrossPromo.Init(Settings("de-de"));
		Run(0.5f);
		Assert.Equal(2, CrossPromo.CrossPromo.banners.Count);

		// A higher version replaces the set: the old banner files are deleted and one.png?5 is
		// saved as 5_one.jpg.
		List("de", "4|de\nhttps://one.example|HOST/one.png?5");
		CrossPromo.CrossPromo.Init(Settings("de-de"));
		Run(0.5f);
		Assert.False(File.Exists(Path.Combine(folder, "1_one.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "2_two.jpg")));
		Assert.True(File.Exists(Path.Combine(folder, "5_one.jpg")));
		Assert.Equal(new[] { "one.jpg" }, CrossPromo.CrossPromo.banners.Select(b => b.name));
	}

	[Fact]
	public void InitCopesWithoutSaveFileOrPanelAndWithOddVersions()
	{
		int newBanners = -1;
		CrossPromo.CrossPromo.onNewBannerCountChanged = n => newBanners = n;
		PromoOptions unsaved = Settings("en");
		// Without a save file Init still succeeds, and an empty list reports zero new banners.
		unsaved.pathSaveFile = null;
		List("en", "1|en\n");
		Assert.True(CrossPromo.CrossPromo.Init(unsaved));
		Run(0.2f);
		Assert.Equal(0, newBanners);

		// A version that is not a number yields no banners, while 3000000000, above int.MaxValue,
		// is still accepted.
		List("en", "x|en\nhttps://one.example|HOST/one.png?1");
		CrossPromo.CrossPromo.Init(Settings("en"));
		Run(0.2f);
		Assert.Empty(Banners());
		List("en", "3000000000|en\nhttps://one.example|HOST/one.png?1");
		CrossPromo.CrossPromo.Init(Settings("en"));
		Run(0.5f);
		Assert.Equal(new[] { "one.jpg" }, Banners());

		// A second CrossPromo with no panel must still load the newer list 3000000001 and save its
		// banner as 1_two.jpg.
		Child(root, "bare", typeof(CrossPromo.CrossPromo));
		List("en", "3000000001|en\nhttps://two.example|HOST/two.png?1");
		CrossPromo.CrossPromo.Init(Settings("en"));
		Run(0.5f);
		Assert.Equal(new[] { "two.jpg" }, CrossPromo.CrossPromo.banners.Select(b => b.name));
		Assert.True(File.Exists(Path.Combine(folder, "1_two.jpg")));
		// One more newer version with the same banner must run without error; nothing is checked
		// afterwards.
		List("en", "3000000002|en\nhttps://two.example|HOST/two.png?1");
		CrossPromo.CrossPromo.Init(Settings("en"));
		Run(0.2f);
	}

	[Fact]
	public void PlayerKeepsTheFirstLanguageThatAnswers()
	{
		// de-de answers first, so en is never requested even though its version is higher.
		List("de-de", "1|de-de\nhttps://one.example|HOST/one.png?1");
		List("en", "2|en\nhttps://two.example|HOST/two.png?1");
		CrossPromo.CrossPromo.Init(Settings("de-de"));
		Run(0.5f);

		Assert.Equal(0, Requests("gp1337_en_googleplay.txt"));
		Assert.Equal(new[] { "one.jpg" }, Banners());
	}

	[Fact]
	public void PanelShowsBannersAndOpensLinks()
	{
		InitWithTwoBanners();
		CrossPromoBanner[] banners = bannerGroup.GetComponentsInChildren<CrossPromoBanner>(false);
		// The back button is not taken while the panel is hidden.
		Assert.False(CrossPromo.CrossPromo.OnBackButton());
		// Showing the panel loads the banner sprites; one.png was 8 pixels wide.
		CrossPromo.CrossPromo.Show(true);
		Assert.Equal(8, banners[0].imgBanner.sprite.texture.width);

		// Without parental mode a banner click opens its link straight away, as does the Facebook
		// button.
		ui.OnClick(banners[1].gameObject);
		Assert.Equal("https://two.example", Host.openedURL);
		ui.OnClick(ui.objBtnFacebook);
		Assert.Equal("https://facebook.example/page", Host.openedURL);

		// isNew is true on the first read of the banner data and false on the next.
		BannerData[] data = CrossPromo.CrossPromo.GetBannerData();
		Assert.Equal(new[] { "https://one.example", "https://two.example" }, data.Select(d => d.link));
		Assert.True(data[0].isNew);
		Assert.Equal(6, data[1].sprite.texture.height);
		Assert.False(CrossPromo.CrossPromo.GetBannerData()[0].isNew);

		// With the panel shown the back button closes it, and Show(false) then unloads the banner
		// sprites.
		Assert.True(CrossPromo.CrossPromo.OnBackButton());
		Assert.False(ui.animator.GetBool("show"));
		CrossPromo.CrossPromo.Show(false);
		Assert.Null(banners[0].imgBanner.sprite);
	}

	[Fact]
	public void ParentalPopupOpensTheLinkOnlyAfterAHold()
	{
		InitWithTwoBanners(true);
		CrossPromo.CrossPromo.Show(true);
		Host.openedURL = null;
		// In parental mode a banner click opens the hold popup instead, with a counter starting at
		// 5.
		ui.OnClick(bannerGroup.GetComponentsInChildren<CrossPromoBanner>(false)[0].gameObject);
		Assert.True(ui.animator.GetBool("popup"));
		Assert.Equal("5", ui.popup.textCounter.text);

		// Releasing after 0.2 seconds opens nothing.
		ui.popup.OnDown();
		Run(0.2f);
		ui.popup.OnUp();
		Run(0.2f);
		Assert.Null(Host.openedURL);

		ui.popup.OnDown();
		// The second hold is passed with a real sleep of just over five seconds before one frame,
		// after which the link opens and the popup closes.
		Thread.Sleep(5100);
		Host.Frame(0.02f);
		Assert.Equal("https://one.example", Host.openedURL);
		Assert.False(ui.animator.GetBool("popup"));

		Assert.True(CrossPromo.CrossPromo.OnBackButton());
		Assert.False(ui.animator.GetBool("show"));
	}

	[Fact]
	public void SingleBannerShowsOneOfTheBanners()
	{
		Sprite sprite = null;
		string link = null, name = null;
		// Before Init the call reports notInitialized; with an empty list it reports
		// noBannersAvailable.
		Assert.Equal(RetVal.notInitialized, CrossPromo.CrossPromo.LoadSingleBanner(ref sprite, ref link, ref name));
		List("en", "1|en");
		CrossPromo.CrossPromo.Init(Settings("en"));
		Run(0.2f);
		Assert.Equal(RetVal.noBannersAvailable, CrossPromo.CrossPromo.LoadSingleBanner(ref sprite, ref link, ref name));

		InitWithTwoBanners();
		Assert.Equal(RetVal.success, CrossPromo.CrossPromo.LoadSingleBanner(ref sprite, ref link, ref name));
		// Which banner is picked is not fixed, so the link is checked against whichever name came
		// back.
		Assert.Equal(name == "one.jpg" ? "https://one.example" : "https://two.example", link);
		Assert.NotNull(sprite);

		GameObject go = Child(root, "single", typeof(RectTransform), typeof(CrossPromoSingleBanner));
		var single = go.GetComponent<CrossPromoSingleBanner>();
		// The component starts enabled; its fields are set while the object is inactive and take
		// effect on activation.
		Assert.True(single.enabled);
		go.SetActive(false);
		single.visibleObject = Child(go, "visible", typeof(RectTransform));
		single.imgBanner = Child(single.visibleObject, "image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		go.SetActive(true);
		Host.Frame(0.02f);
		Assert.True(single.visibleObject.activeSelf);
		Assert.NotNull(single.imgBanner.sprite);
		single.OnClick();
		Assert.StartsWith("https://", Host.openedURL);

		// After Deactivate the single banner disables itself on the next frame.
		CrossPromo.CrossPromo.Deactivate();
		Host.Frame(0.02f);
		Assert.False(single.enabled);
	}

	[Fact]
	public void WrapperPicksTheConfigAndStartsCrossPromo()
	{
		// The wrapper takes its panel texts from the English table.
		ILocaManager.Instance().Load(Repo("src/Loca/en.xml"));
		List("en", "1|en\nhttps://one.example|HOST/one.png?1");
		GameObject go = Child(root, "wrapper", typeof(CrossPromoWrapper));
		var wrapper = go.GetComponent<CrossPromoWrapper>();
		wrapper.serverURL = url;
		// Of three configs, the wrapper is expected to take the Google one that is not full:
		// gp1337 with parental mode.
		wrapper.configs = new[]
		{
			new CrossPromoWrapper.PlatformConfig { platform = PlatformID.ios, appID = "ios1" },
			new CrossPromoWrapper.PlatformConfig { platform = PlatformID.google, appID = "full1", full = true },
			new CrossPromoWrapper.PlatformConfig { platform = PlatformID.google, appID = "gp1337", parental = true }
		};
		wrapper.Init();
		Run(0.5f);

		Assert.Equal("More games", ui.textTitleBanner.text);
		Assert.Equal("Dear parents, hold the button down to leave the game.", ui.popup.textParentPopup.text);
		Assert.True(CrossPromoWrapper.parentalMode);
		Assert.Equal(new[] { "one.jpg" }, Banners());
		Assert.True(File.Exists(Path.Combine(folder, "crosspromo.sav")));

		// Marking the chosen config deactivated makes Init deactivate CrossPromo and hide the
		// panel.
		wrapper.configs[2].deactivated = true;
		wrapper.Init();
		Assert.True(CrossPromo.CrossPromo.deactivated);
		Assert.False(ui.gameObject.activeSelf);
	}
}
