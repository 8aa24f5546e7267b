using GarvoMex;

/// <summary>
/// The scripts' way into the loaded GarvoMex language table.
/// </summary>
public static class LocaManager
{
	public static string activeLocale
	{
		get { return ILocaManager.Instance().CurrentLocale; }
	}

	/// <summary>
	/// Takes a key "group.id", or a bare id found in whichever group holds it; null when the table
	/// has neither.
	/// </summary>
	public static string GetString(string _id)
	{
		ILocaManager loca = ILocaManager.Instance();
		string text = loca[_id];
		if (text != null)
		{
			return text;
		}
		foreach (string key in loca.GetKeys())
		{
			if (key.Substring(key.IndexOf('.') + 1) == _id)
			{
				return loca[key];
			}
		}
		return null;
	}
}
