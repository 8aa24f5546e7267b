/*
 * Loads a per-language sprite from Resources into the sibling Image and then disables itself. Any
 * failure logs and leaves the component enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocaImage : MonoBehaviour {
    public string path;

	void Awake() {
        Init();
	}

	public void Init() {
		Image img = GetComponent<Image>();
		if (img == null)
		{
			Debug.LogError("LocaImage.Init - missing imgae component on " + gameObject.name);
            return;
		}

		if (string.IsNullOrEmpty(LocaManager.activeLocale)) {
			Debug.LogError("LocaImage.Init - no locale set yet");
			return;
		}

		// Path "flags/" with locale "EN" loads the resource "flags/en".
		string resourcePath = path + LocaManager.activeLocale.ToLower();
		Sprite sprite = Resources.Load<Sprite>(resourcePath);
		if (sprite == null) {
			Debug.LogError("LocaImage.Init - resource not found: " + resourcePath);
            return;
        }

        img.sprite = sprite;

        enabled = false;
    }
}
