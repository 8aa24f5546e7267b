/*
 * Finds the sibling Text, optionally swaps its font from FontManager, then disables itself;
 * subclasses extend Init to set content.
 */
using UnityEngine;
using UnityEngine.UI;

public class IText : MonoBehaviour {
	public FontType fontType;
	
	protected Text text;
	
	void Awake() {
		Init();
	}

	public virtual void Init() {
		if (text == null)
		{
			text = GetComponent<Text>();
			if (text == null)
			{
				Debug.LogError("LocaText: no text component found in " + gameObject.name);
				return;
			}
		}
			
		// With undef the font already on the component is kept.
		if (fontType != FontType.undef) {
			text.font = FontManager.GetFont(fontType);
		}
		enabled = false;
	}
}
