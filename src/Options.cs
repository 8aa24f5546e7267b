/*
 * Stores the music and sound switches in PlayerPrefs and notifies listeners on each change. Init
 * must run before the flags are read; until then they are false, and Init treats a missing key as
 * on.
 */
using UnityEngine;

public class Options : MonoBehaviour
{
	public static bool playMusic { get; protected set; }
	public static bool playSounds { get; protected set; }

	public static System.Action<bool> onPlayMusicChanged = delegate(bool a) {};
	public static System.Action<bool> onPlaySoundsChanged = delegate(bool a) {};

	public static void Init ()
	{
		if (PlayerPrefs.HasKey("playMusic"))
		{
			// Stored as an int: 0 means off and any other value means on.
			playMusic = PlayerPrefs.GetInt("playMusic") == 0 ? false : true;
		}
		else
		{
			playMusic = true;
		}

		if (PlayerPrefs.HasKey("playSounds"))
		{
			playSounds = PlayerPrefs.GetInt("playSounds") == 0 ? false : true;
		}
		else
		{
			playSounds = true;
		}
	}

	public void Start ()
	{
	}

	public static void SetMusic (bool _on)
	{
		playMusic = _on;
		PlayerPrefs.SetInt("playMusic", playMusic ? 1 : 0);

		// Listeners are called even when the value did not change.
		onPlayMusicChanged(playMusic);
	}

	public static void SetSound (bool _on)
	{
		playSounds = _on;
		PlayerPrefs.SetInt("playSounds", playSounds ? 1 : 0);

		onPlaySoundsChanged(playSounds);
	}
}
