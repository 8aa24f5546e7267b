/*
 * Displays one cross-promotion banner and opens its link on click. OnEnable and Update keep
 * calling UpdateBanner until a load succeeds. The same call fills the sprite, link and banner id.
 * Once CrossPromo is deactivated, the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using CrossPromo;

public class CrossPromoSingleBanner : MonoBehaviour {
    public GameObject visibleObject;
    public Image imgBanner;

    private string link;
    private string bannerID;
    private bool bannerActive;

    private bool loaded;

    void Start() {
        bannerActive = true;

        visibleObject.SetActive(bannerActive);
    }

    /// <summary>
    /// On the first enable this runs before Start, while bannerActive is still false, so
    /// UpdateBanner returns at once and the first real load happens in Update.
    /// </summary>
    void OnEnable() {
        if (CrossPromo.CrossPromo.deactivated) {
            enabled = false;
        } else {
            loaded = false;

            UpdateBanner();
        }
    }

    void Update() {
        if (CrossPromo.CrossPromo.deactivated) {
            enabled = false;
        } else {
            if (!loaded) {
                UpdateBanner();
            }
        }
    }

    public void UpdateBanner() {
        if (!bannerActive) {
            return;
        }

        Sprite spr = null;

        RetVal ret = CrossPromo.CrossPromo.LoadSingleBanner(ref spr, ref link, ref bannerID);
        visibleObject.SetActive(ret == RetVal.success);

        if (ret == RetVal.success) {
            imgBanner.sprite = spr;
        } else {
            Debug.LogError("CrossPromoSingleBanner - UpdateBanner(): " + ret);
        }

        loaded = (ret == RetVal.success);
    }

    public void OnClick() {
        Application.OpenURL(link);
        Debug.Log("ad banner clicked");
    }
}
