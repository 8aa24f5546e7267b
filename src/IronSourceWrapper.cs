/*
 * Wraps the IronSource SDK for interstitial ads and rewarded videos. Awake spawns an optional
 * prefab and initializes the agent. Start subscribes the rewarded-video handlers, and OnDestroy
 * removes them. Game code calls the static show and load methods and hears about video progress
 * through the static onStartVideo, onStopVideo and onVideoRewardCallback actions. In the editor,
 * availability and outcome come from two inspector flags and a short coroutine, which reach the
 * last awakened instance, so one must exist first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class IronSourceWrapper : MonoBehaviour
{

	static IronSourceWrapper instance;

	// VideoRewards
	public static System.Action<bool> onVideoRewardCallback = delegate(bool a) { };
	public static System.Action onStartVideo = delegate() {};
	public static System.Action onStopVideo = delegate() {};

    public string keyGoogle;
    public string keyAmazon;
    public string keyIOS;

	/// <summary>
	/// Read only in the editor: whether a video counts as available, and whether the simulated
	/// video grants the reward.
	/// </summary>
	public bool editorVideoAvailable = false;
	public bool editorVideoSuccess = false;

	public static bool adsActive {get; protected set;}

	public GameObject ironsourcePrefab;

    static string key;

	static bool waitingForInterstitial;

    void Awake()
	{		
		instance = this;

		DebugLog("Awake");

		if (ironsourcePrefab == null)
		{
			DebugLog("ironsourcePrefab not set");
		}
		else
		{		
			Instantiate(ironsourcePrefab);
		}

		// Set before init and never cleared; it gates the pause forwarding below.
		adsActive=true;

		// Always initializes with keyGoogle, whatever the platform.
		IronSource.Agent.init (keyGoogle);
		IronSource.Agent.validateIntegration ();
		IronSource.Agent.setUserId (string.Empty);
	}
	
	private void Start()
	{
		DebugLog("Start");

		// Video Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

		DebugLog("Start done");
	}

	private void OnDestroy()
	{
		IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
	}
	
	void Update()
	{
	}
	
	public void OnApplicationPause(bool isPaused)
	{
		if(adsActive){
			IronSource.Agent.onApplicationPause(isPaused);
		}
	}

	public static void LoadIntertitial()
	{
		// Requests a load only when no interstitial is ready, so a ready ad is not loaded again.
		if (!IronSource.Agent.isInterstitialReady())
		{
			DebugLog("LoadIntertitial");
			IronSource.Agent.loadInterstitial();
		}
	}
	
	public static void ShowIntertitial()
	{
		// When nothing is ready, this call shows nothing and starts a load instead, so a later
		// call can succeed.
		if (IronSource.Agent.isInterstitialReady())
		{
			DebugLog("ShowIntertitial(true)");
			IronSource.Agent.showInterstitial ("DefaultInterstitial");
		}
		else
		{
			DebugLog("ShowIntertitial(false)");
			IronSource.Agent.loadInterstitial();
		}
	}
	
	public void InterstitialAdLoadFailedEvent(IronSourceError error)
	{
		DebugLog("InterstitialAdLoadFailedEvent "+error.getDescription(), true);
		// Retries the load immediately after each failure.
		IronSource.Agent.loadInterstitial();
	}
	
	public void InterstitialAdShowSucceededEvent()
	{
		DebugLog("InterstitialAdShowSucceededEvent");
	}
	
	public void InterstitialAdShowFailedEvent(IronSourceError error)
	{
		DebugLog("InterstitialAdShowFailedEvent "+error.getDescription(), true);
	}
	
	private void InterstitialAdClickedEvent()
	{
		DebugLog("InterstitialAdClickedEvent");
	}
	
	private void InterstitialAdReadyEvent()
	{
		DebugLog("InterstitialAdReadyEvent");
	}
	
	private void InterstitialAdOpenedEvent()
	{
		DebugLog("InterstitialAdOpenedEvent");
	}
	
	private void InterstitialAdClosedEvent()
	{
		DebugLog("InterstitialAdClosedEvent");
	}

	public static bool IsVideoAvailable()
	{
		// In the editor this reads the instance field, so it throws if no instance has awakened.
		return Application.isEditor ? instance.editorVideoAvailable : IronSource.Agent.isRewardedVideoAvailable ();
	}

	public static bool ShowVideo()
	{
		// The log queries the SDK even in the editor, before the editor branch is chosen.
		DebugLog ("ShowVideo " + IronSource.Agent.isRewardedVideoAvailable().ToString ());

		// True means a show was started, not that the reward was earned; the outcome arrives later
		// through onVideoRewardCallback.
		if (IsVideoAvailable())
		{
			if (Application.isEditor)
				instance.StartCoroutine(instance.DummyVideo());
			else
				IronSource.Agent.showRewardedVideo("DefaultRewardedVideo");
		}
		else
		{
			return false;
		}

		return true;
	}

	private void RewardedVideoAdOpenedEvent()
	{
		onStartVideo ();
		
		// Game audio is paused while the ad is open and resumed when it closes.
		AudioListener.pause = true;

		DebugLog("RewardedVideoAdOpenedEvent");		
	}
	
	private void RewardedVideoAdClosedEvent()
	{
		onStopVideo ();
		
		AudioListener.pause = false;

		DebugLog("RewardedVideoAdClosedEvent");
	}
	
	public void RewardedVideoAvailabilityChangedEvent(bool available)
	{
		DebugLog("RewardedVideoAvailabilityChangedEvent ("+available.ToString()+")");
	}
	
	private void RewardedVideoAdStartedEvent()
	{
		DebugLog("RewardedVideoAdStartedEvent");
	}
	
	private void RewardedVideoAdEndedEvent()
	{
		DebugLog("RewardedVideoAdEndedEvent");
	}
	
	public void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
	{
		DebugLog("RewardedVideoAdRewardedEvent");
		
		onVideoRewardCallback(true);
	}
	
	private void RewardedVideoAdShowFailedEvent(IronSourceError error)
	{
		DebugLog("RewardedVideoAdShowFailedEvent");		
		
		onVideoRewardCallback(false);
	}

    private static void DebugLog(string _msg, bool _error = false)
    {
        if (_error)
        {
            Debug.LogError("IronSourceWrapper: " + _msg);
        }
        else
        {
            Debug.Log("IronSourceWrapper: " + _msg);
        }
    }

	/// <summary>
	/// Mimics the SDK order: start, a wait of two seconds of scaled time (timeScale 0 stalls it),
	/// stop, then the result from editorVideoSuccess.
	/// </summary>
	IEnumerator DummyVideo()
	{
		Debug.Log("IronSourceWrapper:  DummyVideo()");
		onStartVideo();

		yield return new WaitForSeconds(2f);

		onStopVideo();
		onVideoRewardCallback(editorVideoSuccess);
	}
}
