// Stand-in for the ironSource ad SDK, written from the calls that IronSourceWrapper makes. No ad
// is ever ready or available unless a test says so; nothing is shown or downloaded.
using System;

public class IronSource
{
	static IronSource agent;

	public static IronSource Agent
	{
		get { return agent ?? (agent = new IronSource()); }
	}

	// Set by a test only.
	public bool rewardedVideoAvailable;
	public bool interstitialReady;
	public IronSourceError showError;

	// What the SDK was told, for a test to read.
	public string appKey { get; private set; }
	public bool paused { get; private set; }
	public int interstitialLoads { get; private set; }
	public string shownPlacement { get; private set; }

	public static void Reset()
	{
		agent = null;
		IronSourceEvents.onRewardedVideoAdOpenedEvent = null;
		IronSourceEvents.onRewardedVideoAdClosedEvent = null;
		IronSourceEvents.onRewardedVideoAdStartedEvent = null;
		IronSourceEvents.onRewardedVideoAdEndedEvent = null;
		IronSourceEvents.onRewardedVideoAdRewardedEvent = null;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent = null;
	}

	public void init(string _appKey)
	{
		appKey = _appKey;
	}

	public void validateIntegration()
	{
	}

	public void setUserId(string _userId)
	{
	}

	public void onApplicationPause(bool _paused)
	{
		paused = _paused;
	}

	public bool isInterstitialReady()
	{
		return interstitialReady;
	}

	public void loadInterstitial()
	{
		interstitialLoads++;
	}

	public void showInterstitial(string _placement)
	{
		shownPlacement = _placement;
		interstitialReady = false;
	}

	public bool isRewardedVideoAvailable()
	{
		return rewardedVideoAvailable;
	}

	/// <summary>
	/// Plays at once: opened, started, ended, rewarded and closed, or the show failure.
	/// </summary>
	public void showRewardedVideo(string _placement)
	{
		shownPlacement = _placement;
		if (showError != null)
		{
			IronSourceEvents.onRewardedVideoAdShowFailedEvent?.Invoke(showError);
			return;
		}
		IronSourceEvents.onRewardedVideoAdOpenedEvent?.Invoke();
		IronSourceEvents.onRewardedVideoAdStartedEvent?.Invoke();
		IronSourceEvents.onRewardedVideoAdEndedEvent?.Invoke();
		IronSourceEvents.onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(_placement));
		IronSourceEvents.onRewardedVideoAdClosedEvent?.Invoke();
	}
}

public static class IronSourceEvents
{
	public static Action onRewardedVideoAdOpenedEvent;
	public static Action onRewardedVideoAdClosedEvent;
	public static Action onRewardedVideoAdStartedEvent;
	public static Action onRewardedVideoAdEndedEvent;
	public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
}

public class IronSourceError
{
	readonly string description;

	public IronSourceError(string _description)
	{
		description = _description;
	}

	public string getDescription()
	{
		return description;
	}
}

public class IronSourcePlacement
{
	public readonly string placementName;

	public IronSourcePlacement(string _placementName)
	{
		placementName = _placementName;
	}
}
