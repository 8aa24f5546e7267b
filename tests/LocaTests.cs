/*
 * Covers the localisation table and what reads it. ILocaManager loads an XML table rooted at
 * language, with keys made of group and id joined by a dot, and reports the characters used.
 * ILocaEdit builds and saves such tables, FontManager picks a font set and preloads glyphs, and
 * the text and image components fill themselves from the table. Tables are written into the test
 * folder or read from the game's English table in the repository.
 */
using System.IO;
using System.Xml;
using GarvoMex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocaTests : SceneTest
{
	/// <summary>
	/// Always writes the same table.xml, so each call replaces the previous table.
	/// </summary>
	string WriteTable(string _xml)
	{
		string file = Path.Combine(folder, "table.xml");
		File.WriteAllText(file, _xml);
		return file;
	}

	[Fact]
	public void LoadAndRead()
	{
		ILocaManager loca = ILocaManager.Instance();
		Assert.True(loca.Load(WriteTable("<language id=\"de\"><menu><START>Los</START><END>Ende</END></menu><shop><BUY>Kaufen</BUY></shop></language>")));

		Assert.Equal("de", loca.CurrentLocale);
		Assert.Equal("Los", loca["menu.START"]);
		// Keys keep the file order; asked for one group, only the ids inside it come back.
		Assert.Equal(new[] { "menu.START", "menu.END", "shop.BUY" }, loca.GetKeys());
		Assert.Equal(new[] { "BUY" }, loca.GetKeys("shop"));
		Assert.Equal(3, loca.NumEntries);
		// The character set is the distinct characters of all values in ordinal order: Los, Ende
		// and Kaufen give E, K, L, then a, d, e, f, n, o, s, u.
		Assert.Equal("EKLadefnosu", loca.GetUsedCharacterSet());
		// A key needs its group, an id under the wrong group is not found, and an unknown group
		// gives null keys.
		Assert.Null(loca["START"]);
		Assert.Null(loca["game.START"]);
		Assert.Null(loca["menu.BUY"]);
		Assert.Null(loca.GetKeys("game"));

		// A root other than language fails the load and leaves the table empty.
		Assert.False(loca.Load(WriteTable("<table id=\"en\"><menu><START>Go</START></menu></table>")));
		Assert.Equal(0, loca.NumEntries);

		// XML comments in the file are skipped.
		Assert.True(loca.Load(WriteTable("<language id=\"de\"><!-- menu --><menu><!-- start --><START>Los</START></menu></language>")));
		Assert.Equal(new[] { "menu.START" }, loca.GetKeys());
		Assert.Contains("<START>Los</START>", ILocaManager.GetEditor().SaveToText());
	}

	[Fact]
	public void EditSaveAndLoadBack()
	{
		// Clearing the singleton field makes the editor and the manager start with no table.
		typeof(ILocaManager).GetField("s_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		ILocaEdit edit = ILocaManager.GetEditor();
		ILocaManager loca = ILocaManager.Instance();
		edit.InitNewLocaTable("fr");
		Assert.True(edit.Set("menu.START", "Go"));
		Assert.True(edit.Set("menu.START", "Allez"));
		Assert.True(edit.Set("menu.END", "Fin"));
		Assert.True(edit.Set("old.X", "x"));
		// An empty value on a key that does not exist is rejected, while on an existing key it
		// removes that key; a null value on a bare group name removes the whole group.
		Assert.False(edit.Set("none.X", ""));
		Assert.True(edit.Set("menu.END", ""));
		Assert.True(edit.Set("old", null));
		Assert.Equal(new[] { "menu" }, edit.GetLocaGroupNames());
		Assert.Equal(new[] { "START" }, edit.GetLocaIDs("menu"));

		string file = Path.Combine(folder, "saved.xml");
		// Save returns the character set of what is left: Allez gives A, e, l, z.
		Assert.Equal("Aelz", edit.Save(file));
		string text = edit.SaveToText();

		Assert.True(loca.Load(file));
		Assert.Equal("fr", loca.CurrentLocale);
		Assert.Equal(new[] { "menu.START" }, loca.GetKeys());
		Assert.Equal("Allez", loca["menu.START"]);
		Assert.Equal("Aelz", loca.GetUsedCharacterSet());

		var saved = new XmlDocument();
		saved.Load(file);
		var fromText = new XmlDocument();
		fromText.LoadXml(text);
		// The file and SaveToText must hold the same root element.
		Assert.Equal(saved.DocumentElement.OuterXml, fromText.DocumentElement.OuterXml);
	}

	[Fact]
	public void ScriptsReadTheGamesTable()
	{
		Assert.True(ILocaManager.Instance().Load(Repo("src/Loca/en.xml")));

		Assert.Equal("en", LocaManager.activeLocale);
		// Ids without a group are found too, and unknown ids give null.
		Assert.Equal("The store needs an internet connection.", LocaManager.GetString("STORE_OFFLINE"));
		Assert.Equal("More games", LocaManager.GetString("news.NEWS_HEADER"));
		Assert.Contains("%COSTS%", LocaManager.GetString("CONFIRM_BUY_FOR_DIAMONDS"));
		Assert.Null(LocaManager.GetString("NO_SUCH_ID"));
	}

	/// <summary>
	/// Builds a font set; without _button it has no button font.
	/// </summary>
	static FontSet Set(string _id, bool _button)
	{
		return new FontSet { id = _id, fontStd = new Font(_id + "std"), fontBold = new Font(_id + "bold"), fontCounter = new Font(_id + "counter"), fontButton = _button ? new Font(_id + "button") : null };
	}

	[Fact]
	public void FontManagerPicksTheSetAndPreloadsGlyphs()
	{
		FontSet a = Set("a", true), b = Set("b", false);
		// The loca characters and the set id are given before the FontManager is enabled.
		FontManager.SetLocaChars("xyz", "b");
		var go = new GameObject("fonts");
		go.SetActive(false);
		go.AddComponent<FontManager>().fontsets = new[] { a, b };
		go.SetActive(true);

		Assert.Same(b.fontStd, FontManager.GetFont(FontType.std));
		// Set b has no button font, so button text falls back to bold; the loca characters go into
		// the standard and bold fonts and digits into the counter font.
		Assert.Same(b.fontBold, FontManager.GetFont(FontType.button));
		Assert.True(b.fontStd.HasCharacter('x'));
		Assert.True(b.fontBold.HasCharacter('z'));
		Assert.True(b.fontCounter.HasCharacter('7'));

		// A later call switches to set a at once and adds q to its button font but not to the
		// counter font.
		FontManager.SetLocaChars("q", "a");
		Assert.Same(a.fontStd, FontManager.GetFont(FontType.undef));
		Assert.Same(a.fontBold, FontManager.GetFont(FontType.bold));
		Assert.Same(a.fontCounter, FontManager.GetFont(FontType.counter));
		Assert.Same(a.fontButton, FontManager.GetFont(FontType.button));
		Assert.True(a.fontButton.HasCharacter('q'));
		Assert.False(a.fontCounter.HasCharacter('q'));
	}

	/// <summary>
	/// Adds Text, Image and the component while the object is inactive and runs _setup before
	/// activation, so enable-time code sees the configured fields.
	/// </summary>
	static T TextObject<T>(System.Action<T> _setup) where T : MonoBehaviour
	{
		var go = new GameObject("text", typeof(RectTransform));
		go.SetActive(false);
		go.AddComponent<Text>();
		go.AddComponent<Image>();
		T component = go.AddComponent<T>();
		_setup(component);
		go.SetActive(true);
		return component;
	}

	[Fact]
	public void TextComponentsFillTheirText()
	{
		ILocaManager.Instance().Load(Repo("src/Loca/en.xml"));
		var bold = new Font("bold");
		var fonts = new GameObject("fonts");
		fonts.SetActive(false);
		fonts.AddComponent<FontManager>().fontsets = new[] { new FontSet { id = "f", fontStd = new Font("std"), fontBold = bold, fontCounter = new Font("counter") } };
		fonts.SetActive(true);
		FontManager.SetLocaChars("abc", "f");
		Host.version = "2.5";

		// LocaText writes the table entry in the bold font, then disables itself.
		LocaText title = TextObject<LocaText>(t => { t.id = "NEWS_HEADER"; t.fontType = FontType.bold; });
		Assert.Equal("More games", title.GetComponent<Text>().text);
		Assert.Same(bold, title.GetComponent<Text>().font);
		Assert.False(title.enabled);

		// VersionText shows the host's version and leaves the font alone.
		VersionText version = TextObject<VersionText>(t => { });
		Assert.Equal("2.5", version.GetComponent<Text>().text);
		Assert.Null(version.GetComponent<Text>().font);
		Assert.False(version.enabled);

		Host.resourcesPath = folder;
		File.WriteAllBytes(Path.Combine(folder, "flag_en.png"), new Texture2D(4, 2).EncodeToPNG());
		// LocaImage loads its path plus the current locale, here flag_en, from the resources path.
		LocaImage flag = TextObject<LocaImage>(i => i.path = "flag_");
		Assert.Equal(4, flag.GetComponent<Image>().sprite.texture.width);
		Assert.False(flag.enabled);

		LocaImage missing = null;
		// A missing image is logged with its full name, leaves no sprite and keeps the component
		// enabled.
		string log = Log(() => missing = TextObject<LocaImage>(i => i.path = "none_"));
		Assert.Contains("resource not found: none_en", log);
		Assert.Null(missing.GetComponent<Image>().sprite);
		Assert.True(missing.enabled);
	}
}
