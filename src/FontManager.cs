/*
 * Selects one font set by id and exposes its fonts through static properties. SetLocaChars stores
 * the characters and the id. If an instance already exists, SetLocaChars runs Init itself;
 * otherwise Awake runs Init later, so either call order works. Init pre-renders those characters
 * plus the digits into the fonts' textures.
 */
using UnityEngine;

[System.Serializable]
public class FontSet
{
    public string id;
    public Font fontStd;
    public Font fontBold;
    public Font fontCounter;
	public Font fontButton;
}

public class FontManager : MonoBehaviour
{
    static FontManager instance;
	public FontSet[] fontsets;
	/// <summary>
	/// Static so that values set before any instance awakes survive until Awake.
	/// </summary>
	static string locaChars;
	static string fontID;

	public static Font fontStd { get; protected set; }
	public static Font fontBold { get; protected set; }
	public static Font fontCounter { get; protected set; }
	public static Font fontButton { get; protected set; }
	public static bool initialized { get { return instance != null;}}

    void Awake()
    {
        instance = this;
		// Init runs here only if SetLocaChars already stored non-empty characters.
		if (!string.IsNullOrEmpty(locaChars))
		{
			Init();
		}
    }

	public static void SetLocaChars(string _chars, string _fontID)
	{
		locaChars = _chars;
		fontID = _fontID;

		if (instance != null)
		{
			Init();
		}
	}

	private static void Init()
	{
		// An empty id is only logged; the search below still runs.
		if (string.IsNullOrEmpty(fontID))
		{
			Debug.LogError("FontManager Init(): fontID empty!");
		}

        if (instance.fontsets == null || instance.fontsets.Length < 1)
        {
            Debug.LogError("FontManager Init(): no fontsets!");
            return;
        }

        // The first set whose id equals fontID wins. If none matches, the static fonts keep their
        // earlier values.
        for (int i = 0; i < instance.fontsets.Length; i++)
        {
            if (instance.fontsets[i].id.Equals(fontID))
            {
                fontStd = instance.fontsets[i].fontStd;
                fontBold = instance.fontsets[i].fontBold;
                fontCounter = instance.fontsets[i].fontCounter;
                fontButton = instance.fontsets[i].fontButton;
                break;
            }
        } 

        // Requesting the characters up front puts their glyphs into the dynamic font textures
        // before any text draws. The counter font only needs the digits.
        fontStd.RequestCharactersInTexture(locaChars + "0123456789");
        fontBold.RequestCharactersInTexture(locaChars + "0123456789");
        fontCounter.RequestCharactersInTexture("0123456789");

		// A set without a button font falls back to the bold font.
		if (fontButton != null)
		{
			fontButton.RequestCharactersInTexture(locaChars + "0123456789");
		}
		else
		{
			fontButton = fontBold;
		}
	}

    /// <summary>
    /// Any value other than bold, counter or button falls through to fontStd.
    /// </summary>
    public static Font GetFont(FontType _type)
    {
        switch (_type)
        {
            case FontType.bold:
                return fontBold;
            case FontType.counter:
                return fontCounter;
			case FontType.button:
				return fontButton;
            default:
                return fontStd;
        }
    }
}
