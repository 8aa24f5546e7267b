/*
 * Starts CrossPromo at scene start with fixed options: the Google Play list, "de-de" requested so
 * that "de" and "en" are the fallbacks, a refresh every 300 idle seconds, and a save file under
 * the persistent data path, whose folder also receives the banner images.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CrossPromoExample : MonoBehaviour
{
    public Font fontNormal;
    public Font fontBold;
    public Font fontCounter;

    void Start ()
    {
        CrossPromo.CrossPromo.Init(new CrossPromo.Options
        {
            platform = CrossPromo.PlatformID.google,
            id = "gp1337",
            language = "de-de",
            parentalMode = false,
            textTitleBanner = "More Games from Renvefen",
            textParentPopup = "Dear parents,Hold down...",
            textParentButton = "continue",
            fontParentPopup = fontNormal,
            fontParentButton = fontNormal,
            fontParentCounter = fontCounter,
            fontTitleBanner = fontBold,
            refreshInterval = 300,
            urlFacebookBrowser = "https://www.facebook.com/pages/Example-Game/100000000000000",
            urlFacebookApp = "fb://profile/100000000000000",
            pathSaveFile = Application.persistentDataPath + "/crosspromo.sav"
        });
    }
}
