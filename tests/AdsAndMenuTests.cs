/*
 * Exercises OptionsMenu and IronSourceWrapper in a built scene and checks what they show and call
 * as frames pass. The menu test switches states and reads the start button's height after set run
 * times. It also clicks the button under two loaded languages, checking which privacy address
 * reaches Host.openedURL and that the Init callback fires on each click. Ads wires the wrapper's
 * static callbacks into one event list, so the video tests can compare the exact order of start,
 * reward and stop events and the AudioListener.pause value seen at each. Outcomes are steered
 * through fields on IronSource.Agent and through Host.isEditor.
 */
using System.Collections.Generic;
using GarvoMex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsAndMenuTests : SceneTest
{
	[Fact]
	public void OptionsMenuShowsVersionStartButtonAndPolicy()
	{
		// The static initialized flag is cleared so this test starts uninitialised whatever ran
		// before; Init then returns false because no OptionsMenu exists yet.
		typeof(OptionsMenu).GetProperty("initialized").SetValue(null, false);
		Assert.False(OptionsMenu.Init(null));
		GameObject root = Root();
		var menu = Child(root, "menu", typeof(OptionsMenu)).GetComponent<OptionsMenu>();
		menu.ui = Child(root, "ui", typeof(OptionsMenuUI)).GetComponent<OptionsMenuUI>();
		GameObject button = menu.ui.objStartButton = Child(root, "start");
		menu.ui.objVersion = Child(root, "version", typeof(Text));
		button.transform.position = new Vector3(100, 300, 0);
		Host.version = "3.1";
		root.SetActive(true);

		// Hide is set before Init and the button is still active; only the Init call hides it and
		// fills the version text as "v" plus Application.version.
		OptionsMenu.SetState(OptionsMenu.State.hide);
		Assert.True(button.activeSelf);
		int clicks = 0;
		Assert.True(OptionsMenu.Init(() => clicks++));
		Assert.Equal("v3.1", menu.ui.objVersion.GetComponent<Text>().text);
		Assert.False(button.activeSelf);

		OptionsMenu.SetState(OptionsMenu.State.start);
		Assert.True(button.activeSelf);
		// The start state moves the button linearly from 100 to 300 over 0.5 s, 400 units a
		// second, so after 0.25 s it stands at 200 and after 0.55 s it is back at 300.
		Run(0.25f, 0.025f);
		Assert.Equal(200, button.transform.position.y, 2);
		Run(0.3f);
		Assert.Equal(300, button.transform.position.y, 3);

		// A German language file selects the de privacy address, and loading en.xml switches to
		// the English one; each click also calls the Init callback once, so clicks reads 1 and
		// then 2.
		ILocaManager.Instance().LoadFromText(System.Text.Encoding.UTF8.GetBytes("<language id=\"de-de\"/>"));
		menu.ui.OnClick(button);
		Assert.Equal("http://www.publisher.example/de/datenschutz/", Host.openedURL);
		Assert.Equal(1, clicks);
		ILocaManager.Instance().Load(Repo("src/Loca/en.xml"));
		menu.ui.OnClick(button);
		Assert.Equal("http://www.publisher.example/en/privacy-policy/", Host.openedURL);
		Assert.Equal(2, clicks);

		// Full hides the version at once, while the button slides down for the same 0.5 s and is
		// deactivated only after it arrives.
		OptionsMenu.SetState(OptionsMenu.State.full);
		Assert.False(menu.ui.objVersion.activeSelf);
		Run(0.25f, 0.025f);
		Assert.True(button.activeSelf);
		Assert.Equal(200, button.transform.position.y, 2);
		Run(0.3f);
		Assert.False(button.activeSelf);

		OptionsMenu.SetState(OptionsMenu.State.start);
		Host.Frame(0.025f);
		// One 0.025 s frame of a new start move gives 100 + 400 × 0.025 = 110, so the slide
		// restarts from the bottom.
		Assert.Equal(110, button.transform.position.y, 2);
	}

	/// <summary>
	/// The start and reward handlers log AudioListener.pause as it is at that moment. The frame
	/// after activation lets the wrapper pass keyGoogle to the agent as its appKey.
	/// </summary>
	IronSourceWrapper Ads(List<string> _events)
	{
		IronSource.Reset();
		IronSourceWrapper.onStartVideo = () => _events.Add("start " + AudioListener.pause);
		IronSourceWrapper.onStopVideo = () => _events.Add("stop");
		IronSourceWrapper.onVideoRewardCallback = r => _events.Add("reward " + r + " " + AudioListener.pause);
		GameObject root = Root();
		var ads = Child(root, "ads", typeof(IronSourceWrapper)).GetComponent<IronSourceWrapper>();
		ads.keyGoogle = "key-google";
		root.SetActive(true);
		Host.Frame(0.02f);
		return ads;
	}

	[Fact]
	public void AdsPlayVideosAndInterstitials()
	{
		var events = new List<string>();
		IronSourceWrapper ads = Ads(events);
		Assert.Equal("key-google", IronSource.Agent.appKey);

		Assert.False(IronSourceWrapper.ShowVideo());
		IronSource.Agent.rewardedVideoAvailable = true;
		Assert.True(IronSourceWrapper.IsVideoAvailable());
		Assert.True(IronSourceWrapper.ShowVideo());
		// A shown video yields start with audio still playing, then reward true with audio paused,
		// then stop, after which pause is false again.
		Assert.Equal(new[] { "start False", "reward True True", "stop" }, events);
		Assert.False(AudioListener.pause);

		events.Clear();
		// With showError set, only a failed reward is reported, with no start or stop and with
		// audio left unpaused.
		IronSource.Agent.showError = new IronSourceError("no fill");
		IronSourceWrapper.ShowVideo();
		Assert.Equal(new[] { "reward False False" }, events);

		// While no interstitial is ready, the show and load calls leave the load count at two and
		// show nothing; once one is ready, a load adds no count and a show uses the
		// DefaultInterstitial placement.
		IronSourceWrapper.ShowIntertitial();
		IronSourceWrapper.LoadIntertitial();
		Assert.Equal(2, IronSource.Agent.interstitialLoads);
		Assert.NotEqual("DefaultInterstitial", IronSource.Agent.shownPlacement);
		IronSource.Agent.interstitialReady = true;
		IronSourceWrapper.LoadIntertitial();
		IronSourceWrapper.ShowIntertitial();
		Assert.Equal(2, IronSource.Agent.interstitialLoads);
		Assert.Equal("DefaultInterstitial", IronSource.Agent.shownPlacement);

		Host.Pause(true);
		Assert.True(IronSource.Agent.paused);

		// A second wrapper created after the first is destroyed must still deliver the static
		// callbacks in the same order.
		Object.Destroy(ads.gameObject);
		GameObject again = Root();
		Child(again, "ads", typeof(IronSourceWrapper));
		again.SetActive(true);
		Host.Frame(0.02f);
		events.Clear();
		IronSource.Agent.showError = null;
		IronSourceWrapper.ShowVideo();
		Assert.Equal(new[] { "start False", "reward True True", "stop" }, events);
	}

	[Fact]
	public void EditorPlaysTheDummyVideo()
	{
		var events = new List<string>();
		IronSourceWrapper ads = Ads(events);
		// In the editor the agent's availability is ignored and editorVideoAvailable decides
		// instead. The dummy video ends between 1.9 and 2.1 s later, reporting stop before reward,
		// with audio unpaused, and it never shows a placement on the agent.
		Host.isEditor = true;
		IronSource.Agent.rewardedVideoAvailable = true;
		Assert.False(IronSourceWrapper.IsVideoAvailable());
		Assert.False(IronSourceWrapper.ShowVideo());

		ads.editorVideoAvailable = true;
		ads.editorVideoSuccess = true;
		Assert.True(IronSourceWrapper.ShowVideo());
		Assert.Equal(new[] { "start False" }, events);
		Run(1.9f);
		Assert.Single(events);
		Run(0.2f);
		Assert.Equal(new[] { "start False", "stop", "reward True False" }, events);
		Assert.Null(IronSource.Agent.shownPlacement);
	}
}
