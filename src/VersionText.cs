/*
 * After the base Init, writes the bare application version into the text component when one
 * exists.
 */
using UnityEngine;

public class VersionText : IText
{
	public override void Init ()
	{
		base.Init();

		if (text != null)
		{
			text.text = Application.version;
		}
	}
}
