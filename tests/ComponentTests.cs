/*
 * Drives small scene components through the test host. Each test builds a few objects under a
 * shared root and sets their public fields, or private ones through Set. It then advances the host
 * with Host.Frame or Run and checks what the component changed. Host fields such as
 * internetReachability, keys, acceleration, isEditor and resourcesPath supply the device state the
 * components read, so a test sets them before the frame that should react. Components that read or
 * delete files get them written into the per-test folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests : SceneTest
{
	/// <summary>
	/// Shared parent for the objects of one test; each test instance gets a fresh one from the
	/// constructor.
	/// </summary>
	readonly GameObject root;

	public ComponentTests()
	{
		root = new GameObject("scene");
	}

	[Fact]
	public void ConditionalActiveFollowsTheOnlineState()
	{
		GameObject a = Child(root, "a"), b = Child(root, "b"), c = Child(root, "c");
		var online = Child(root, "online", typeof(ConditionalActive)).GetComponent<ConditionalActive>();
		online.type = ConditionalActiveType.online;
		online.objects = new[] { a, b };
		// The undef component is given no type, and the test expects it to switch its object off
		// even while online.
		var undef = Child(root, "undef", typeof(ConditionalActive)).GetComponent<ConditionalActive>();
		undef.objects = new[] { c };
		// One frame lets both components apply the current reachability; before it nothing has
		// changed.
		Host.Frame(0.02f);
		Assert.True(a.activeSelf && b.activeSelf);
		Assert.False(c.activeSelf);

		// Dropping reachability must turn off the online component's objects on the next frame.
		Host.internetReachability = NetworkReachability.NotReachable;
		Host.Frame(0.02f);
		Assert.False(a.activeSelf || b.activeSelf);
		// A type changed at run time is picked up on the next frame without re-enabling the
		// component.
		online.type = ConditionalActiveType.offline;
		Host.Frame(0.02f);
		Assert.True(a.activeSelf && b.activeSelf);
		Assert.False(c.activeSelf);
	}

	[Fact]
	public void NotifierShowsCountsAndPlaysOnChange()
	{
		GameObject go = Child(root, "notifier", typeof(Animation), typeof(Notifier));
		var notifier = go.GetComponent<Notifier>();
		notifier.text = Child(go, "count", typeof(Text)).GetComponent<Text>();
		var animation = go.GetComponent<Animation>();

		// A positive value shows the object, writes the number and starts the animation.
		notifier.SetValue(3);
		Assert.True(go.activeSelf && animation.isPlaying);
		Assert.Equal("3", notifier.text.text);
		// The animation is stopped by hand and the same value set again, which checks that only a
		// change replays it.
		animation.Stop();
		notifier.SetValue(3);
		Assert.False(animation.isPlaying);
		// With hideIfNotPositiv still on, zero hides the whole object.
		notifier.SetValue(0);
		Assert.False(go.activeSelf);
		// With hiding off, zero counts as a shown value: the object comes back, plays again and
		// shows 0.
		notifier.hideIfNotPositiv = false;
		notifier.SetValue(0);
		Assert.True(go.activeSelf && animation.isPlaying);
		Assert.Equal("0", notifier.text.text);
	}

	[Fact]
	public void PopupsAndLifetimeComponents()
	{
		// The callback stores the answer the popup was closed with; null means it has not been
		// called yet.
		bool? answer = null;
		GameObject first = Child(root, "import", typeof(Animator), typeof(ImportPopup));
		first.GetComponent<ImportPopup>().Show(a => answer = a);
		Assert.True(ImportPopup.IsVisible());
		Assert.True(first.GetComponent<Animator>().GetBool("show"));
		// A yes answer calls back at once and destroys the popup, and Unity's overloaded == makes
		// the destroyed object compare equal to null.
		first.GetComponent<ImportPopup>().OnButton(true);
		Assert.True(answer);
		Assert.False(ImportPopup.IsVisible());
		Assert.True(first == null);

		GameObject second = Child(root, "import", typeof(Animator), typeof(ImportPopup));
		var animator = second.GetComponent<Animator>();
		second.GetComponent<ImportPopup>().Show(a => answer = a);
		// A no answer only asks the animator to hide, so the popup still counts as visible and the
		// callback waits.
		second.GetComponent<ImportPopup>().OnButton(false);
		Assert.True(animator.GetBool("hide"));
		Assert.True(ImportPopup.IsVisible());
		// Invoking the state-exit behaviour directly plays the part of the animator finishing the
		// hide animation; only then does the callback get false and the object go inactive.
		new ImportPopupHideNotifier().OnStateExit(animator, new AnimatorStateInfo(), 0);
		Assert.False(answer);
		Assert.False(ImportPopup.IsVisible());
		Assert.False(second.activeSelf);

		GameObject hidden = Child(root, "popup", typeof(Animator));
		// Entering the hidden state deactivates the object that owns the animator.
		new OnPopupHidden().OnStateEnter(hidden.GetComponent<Animator>(), new AnimatorStateInfo(), 0);
		Assert.False(hidden.activeSelf);

		// DisableOnStart has switched its object off by the time Child returns.
		Assert.False(Child(root, "disabled", typeof(DisableOnStart)).activeSelf);
		// Two OneInstance objects exist until the next frame, after which only the first, which
		// also carries DontDestroy, is left.
		GameObject kept = Child(root, "kept", typeof(DontDestroy), typeof(OneInstance));
		GameObject again = Child(root, "again", typeof(OneInstance));
		Host.Frame(0.02f);
		Assert.True(kept != null);
		Assert.True(again == null);
	}

	/// <summary>
	/// Builds a snow globe with a maximum rate of 100 and the caller's shake thresholds, start
	/// burst length and fade. Activation comes last so that enable-time code reads the configured
	/// values.
	/// </summary>
	static GameObject Globe(string _name, float _minShake, float _maxShake, float _burst, float _fade)
	{
		GameObject go = Child(null, _name, typeof(ParticleSystem), typeof(Snowglobe));
		var globe = go.GetComponent<Snowglobe>();
		globe.maxEmissionRate = 100;
		globe.minShakeDiff = _minShake;
		globe.maxShakeDiff = _maxShake;
		globe.startEmissionDuration = _burst;
		globe.startEmissionFade = _fade;
		go.SetActive(true);
		return go;
	}

	[Fact]
	public void SnowglobeEmitsFromTheStartBurstAndShaking()
	{
		// Burst of 1 second followed by a 2 second fade; emission is expected to be off before any
		// frame has run.
		GameObject go = Globe("globe", 0.6f, 100, 1, 2);
		var emission = go.GetComponent<ParticleSystem>().emission;
		Assert.False(emission.enabled);

		// Half a second into the burst the rate is expected at 20, at 2 seconds about 10, and by
		// 3.5 seconds emission has stopped.
		Run(0.5f);
		Assert.Equal(20, emission.rateOverTime.constant, 3);
		Run(1.5f);
		Assert.Equal(10, emission.rateOverTime.constant, 0);
		Run(1.5f);
		Assert.False(emission.enabled);

		// Holding Space counts as shaking: the rate rises the longer it is held, and three seconds
		// after release emission is off again.
		Host.keys.Add(KeyCode.Space);
		Run(0.2f);
		float held = emission.rateOverTime.constant;
		Assert.True(emission.enabled && held > 0);
		Run(0.2f);
		Assert.True(emission.rateOverTime.constant > held);
		Host.keys.Clear();
		Run(3);
		Assert.False(emission.enabled);

		// Alternating x between 0 and 1 each frame is expected to count as shaking for a minimum
		// difference of 0.6.
		for (int i = 0; i < 10; i++)
		{
			Host.acceleration = new Vector3(i % 2, 0, 0);
			Host.Frame(0.02f);
		}
		Assert.True(emission.enabled && emission.rateOverTime.constant > 0);

		Host.acceleration = new Vector3(0, -1, 0);
		// A new globe with a minimum difference of 2 and no start burst sees only steady
		// acceleration, so it stays off.
		GameObject still = Globe("still", 2, 10, 0, 0);
		Host.Frame(0.02f);
		Assert.False(still.GetComponent<ParticleSystem>().emission.enabled);

		// Equal minimum and maximum differences must still let Space start emission.
		GameObject even = Globe("even", 0.6f, 0.6f, 0, 0);
		Host.keys.Add(KeyCode.Space);
		Run(0.2f);
		Assert.True(even.GetComponent<ParticleSystem>().emission.enabled);
	}

	[Fact]
	public void FpsShowsTheAverageOfTheLastThirtyFrames()
	{
		var text = Child(root, "fps", typeof(Text), typeof(FPS)).GetComponent<Text>();
		// Thirty frames of 0.02 seconds give 50.0. The next fifteen frames of 0.04 seconds leave
		// fifteen of each among the last thirty, an average of 0.03 seconds per frame and so 33.3.
		Run(0.6f, 0.02f);
		Assert.Equal("50.0", text.text);
		Run(0.6f, 0.04f);
		Assert.Equal("33.3", text.text);
	}

	[Fact]
	public void ScreenFitAndFillSizesThePlatformsImages()
	{
		// Runs the same layout once as editor and once as device, with iOS set as the editor
		// platform.
		foreach (bool editor in new[] { true, false })
		{
			Host.isEditor = editor;
			GameObject go = Child(null, "splash", typeof(RectTransform), typeof(ScreenFitAndFill));
			((RectTransform)go.transform).sizeDelta = new Vector2(1920, 1080);
			Image[] images = new[] { "left", "android", "ios", "right" }.Select(n => Child(go, n, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToArray();
			var fit = go.GetComponent<ScreenFitAndFill>();
			Set(fit, "imgLeft", images[0]);
			Set(fit, "imgCenterAndroid", images[1]);
			Set(fit, "imgCenterIOS", images[2]);
			Set(fit, "imgRight", images[3]);
			Set(fit, "editorPlattform", EditorPlattform.ios);
			go.SetActive(true);
			Host.Frame(0.02f);

			Assert.Equal(new[] { editor, !editor, editor, editor }, images.Select(i => i.gameObject.activeSelf));
			// In the editor the left, iOS and right images are active, and each side image gets
			// the 420 pixels beside a 1080 square, (1920 - 1080) / 2. On the device only the
			// Android center image is active, as a 1920 square that fills the width.
			if (editor)
				Assert.Equal(new Vector2(420, 1080), images[0].rectTransform.sizeDelta);
			else
				Assert.Equal(new Vector2(1920, 1920), images[1].rectTransform.sizeDelta);
		}
	}

	[Fact]
	public void WaitingForObbSpawnsOnceTheDataIsThere()
	{
		// The resources path points at the empty test folder, so no data is found at first.
		Host.resourcesPath = folder;
		GameObject prefab = Child(null, "prefab", typeof(Camera));
		prefab.tag = "MainCamera";
		GameObject go = Child(null, "obb", typeof(WaitingForObb));
		// The null entry in the list must be skipped without failing.
		go.GetComponent<WaitingForObb>().objectsToInstantiate = new[] { prefab, null };
		go.SetActive(true);
		// Two seconds without the file spawn nothing; once test.png exists, a little over a second
		// is enough for the prefab to be cloned and the waiting object to destroy itself.
		Run(2);
		Assert.Null(Camera.main);
		File.WriteAllBytes(Path.Combine(folder, "test.png"), new Texture2D(1, 1).EncodeToPNG());
		Run(1.1f);
		Assert.Equal("prefab(Clone)", Camera.main.name);
		Assert.True(go == null);
	}

	[Fact]
	public void NewsRemoverDeletesTheOldNewsBanners()
	{
		foreach (string file in new[] { "old1.png", "old2.png", "keep.png" })
			File.WriteAllText(Path.Combine(folder, file), "x");
		// The news file is UTF-16. The banner on the line starting with / survives, while the
		// banners named on the other lines are deleted.
		File.WriteAllText(Path.Combine(folder, "news.sv"), "1*a*b*c*banner\n/ comment|x|y|keep.png\nl|u|n|old1.png\nl|u|n|old2.png\n", System.Text.Encoding.Unicode);
		GameObject go = Child(root, "news", typeof(NewsRemover));
		Host.Frame(0.02f);

		// The listing also shows news.sv itself removed, and the component removes itself after
		// its one pass.
		Assert.Equal(new[] { "keep.png" }, Directory.GetFiles(folder).Select(Path.GetFileName));
		Assert.Null(go.GetComponent<NewsRemover>());
	}

	[Fact]
	public void StoreStudioShowsOnePreviewAtATime()
	{
		GameObject studio = Child(null, "studio", typeof(StoreStudio));
		GameObject set = Child(studio, "set", typeof(StoreStudioSet));
		var camera = Child(set, "camera", typeof(Camera)).GetComponent<Camera>();
		camera.targetTexture = new RenderTexture(32, 32, 16);
		GameObject position = Child(set, "position");
		// The set's id, camera and position are private, so Set fills them by reflection before
		// the studio is activated, and the set stays inactive until a preview is asked for.
		Set(set.GetComponent<StoreStudioSet>(), "__id", 2);
		Set(set.GetComponent<StoreStudioSet>(), "cam", camera);
		Set(set.GetComponent<StoreStudioSet>(), "position", position);
		studio.SetActive(true);
		Assert.False(set.activeSelf);
		GameObject prefab = Child(null, "model", typeof(Animator));

		// SetPreview returns the set camera's render texture and activates the set. It also places
		// an active copy of the prefab under the position object with its preview flag on, leaving
		// the prefab itself untouched.
		Assert.Same(camera.targetTexture, StoreStudio.SetPreview(2, prefab));
		Assert.True(set.activeSelf);
		Transform copy = position.transform.GetChild(0);
		Assert.True(copy.gameObject.activeSelf);
		Assert.True(copy.GetComponent<Animator>().GetBool("preview"));
		Assert.False(prefab.GetComponent<Animator>().GetBool("preview"));

		// StopPreview removes the copy and deactivates the set, and an id with no set returns
		// null.
		StoreStudio.StopPreview();
		Assert.Equal(0, position.transform.childCount);
		Assert.False(set.activeSelf);
		Assert.Null(StoreStudio.SetPreview(7, prefab));
	}
}
