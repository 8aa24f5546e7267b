/*
 * Sizes background images to this rect once at Start. In ios mode, a square center as tall as the
 * rect is flanked by two side images that fill the leftover width. Otherwise, a single square
 * center as wide as the rect is used. Outside the editor the mode is always android; the inspector
 * choice applies only in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFitAndFill : MonoBehaviour
{
	[SerializeField]
	protected EditorPlattform editorPlattform = EditorPlattform.android;

	[SerializeField]
	protected Image imgLeft = null;

	[SerializeField]
	protected Image imgCenterAndroid = null;

	[SerializeField]
	protected Image imgCenterIOS = null;

	[SerializeField]
	protected Image imgRight = null;

	protected EditorPlattform mode;

	void Start ()
	{
		RectTransform rt = (RectTransform)transform;

		if (Application.isEditor)
		{
			mode = editorPlattform;
		}
		else
		{
			mode = EditorPlattform.android;
		}

		if (mode == EditorPlattform.ios)
		{
			imgCenterIOS.rectTransform.sizeDelta = new Vector2(rt.rect.height, rt.rect.height);
			// For example, a 1920×1080 rect gives a 1080 square and two sides of (1920 - 1080) *
			// 0.5 = 420 each.
			float sideWidth = (rt.rect.width - rt.rect.height) * 0.5f;
			imgLeft.rectTransform.sizeDelta = new Vector2(sideWidth, rt.rect.height);
			imgRight.rectTransform.sizeDelta = new Vector2(sideWidth, rt.rect.height);
		}
		else
		{
			imgCenterAndroid.rectTransform.sizeDelta = new Vector2(rt.rect.width, rt.rect.width);
		}

		EnableImages(true);
	}

	/// <summary>
	/// The other mode's images are deactivated whatever _enable is.
	/// </summary>
	public void EnableImages (bool _enable)
	{
		if (mode == EditorPlattform.ios)
		{
			imgCenterAndroid.gameObject.SetActive(false);
			imgCenterIOS.gameObject.SetActive(_enable);
			imgLeft.gameObject.SetActive(_enable);
			imgRight.gameObject.SetActive(_enable);
		}
		else
		{
			imgCenterAndroid.gameObject.SetActive(_enable);
			imgCenterIOS.gameObject.SetActive(false);
			imgLeft.gameObject.SetActive(false);
			imgRight.gameObject.SetActive(false);
		}
	}
}
