/*
 * Per-banner component: CrossPromoUI fills imgBanner and link, and reads link on click.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class CrossPromoBanner : MonoBehaviour {
    public Image imgBg;
    public Image imgBanner;
    public string link;
 
    void Start () {
	}
	
	void Update () {
	}
}
