using UnityEngine;
using UnityEngine.UI;

public class ImportPopup : MonoBehaviour
{
	private OnImportPopupHideDelegate callback;

	/// <summary>
	/// True from Show until the popup is hidden again.
	/// </summary>
	static bool show = false;

	public static bool IsVisible()
	{
		return show;
	}

    /// <summary>
    /// Always returns false.
    /// </summary>
    public bool Show(OnImportPopupHideDelegate _callback)
	{
		Animator anim = GetComponent<Animator> ();
        gameObject.SetActive(true);
		this.callback = _callback;
		show = true;
		anim.SetTrigger ("show");

        return false;
	}
	
	public void OnButton(bool _acceppted)
	{
		// Accepting destroys the popup at once, so OnHideComplete never runs: show is cleared here
		// and the callback gets only true.
		if (_acceppted) {
			if (callback != null) {
				callback(true);
			}
			show = false;
			Destroy (gameObject);
		} else {
			Animator anim = GetComponent<Animator> ();
			anim.SetTrigger ("hide");
		}
	}

	/// <summary>
	/// Called by ImportPopupHideNotifier when the hide animation state exits. It reports false.
	/// </summary>
	public void OnHideComplete()
	{
		if (callback != null) {
			callback (false);
		}
		show = false;
		gameObject.SetActive (false);
	}
}

public delegate void OnImportPopupHideDelegate(bool _accepted);
