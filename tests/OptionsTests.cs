/*
 * Checks that the music and sound flags start on, announce changes through their events, are
 * written to PlayerPrefs and are read back by Init.
 */
using UnityEngine;
using Xunit;

public class OptionsTests : SceneTest
{
	[Fact]
	public void FlagsAreKeptInPlayerPrefsAndAnnounced()
	{
		Options.Init();
		Assert.True(Options.playMusic);
		Assert.True(Options.playSounds);

		bool? music = null, sounds = null;
		Options.onPlayMusicChanged += on => music = on;
		Options.onPlaySoundsChanged += on => sounds = on;
		Options.SetMusic(false);
		Options.SetSound(false);
		Assert.Equal(false, music);
		Assert.Equal(false, sounds);
		Assert.Equal(0, PlayerPrefs.GetInt("playMusic", 1));

		// Writing PlayerPrefs directly before a second Init shows that Init rereads both flags.
		PlayerPrefs.SetInt("playSounds", 1);
		Options.Init();
		Assert.False(Options.playMusic);
		Assert.True(Options.playSounds);
	}
}
