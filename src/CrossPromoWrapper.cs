/*
 * Builds one cross-promotion options object from inspector configs, localized texts, fonts and
 * paths, then passes it to CrossPromo.CrossPromo.Init or calls Deactivate instead. Init copies the
 * current values of LocaManager and FontManager at call time, so they must be ready before it
 * runs. The options object is kept in a static field, so parentalMode reports the chosen config's
 * parental flag after Init.
 */
using UnityEngine;

public class CrossPromoWrapper : MonoBehaviour
{
    
    [System.Serializable]
    public class PlatformConfig
    {
        public string id;
        public CrossPromo.PlatformID platform;
        public bool full;
        public string appID;
        public bool parental;
        public bool deactivated;
    }

    public PlatformConfig[] configs;
    public string urlFacebookBrowser;
    public string urlFacebookApp;
    public string nameSaveFile = "crosspromo.sav";
    public string serverURL;
    /// <summary>
    /// Null until Init runs; parentalMode treats that as false.
    /// </summary>
    static CrossPromo.Options options;
    static CrossPromoWrapper instance;

    bool deactivated;

    public static bool parentalMode
    {
        get { return (options != null ? options.parentalMode : false); }
    }

    public CrossPromoWrapper()
    {
        instance = this;
    }

    public void Init()
    {
        bool initialized = false;
        options = new CrossPromo.Options();

        // The platform is fixed to google, so configs for every other platform are skipped.
        options.platform = CrossPromo.PlatformID.google;

        // Takes the first config for the platform whose full flag is false. For example, with
        // configs [google full, google not full], index 1 is used. When none matches, initialized
        // stays false and deactivated keeps its earlier value.
        for (int i = 0; i < configs.Length; i++)
        {
            if (configs[i].platform != options.platform) continue;
            if (configs[i].full) continue;

            options.id = configs[i].appID;
            options.parentalMode = configs[i].parental;
            deactivated = configs[i].deactivated;
            initialized = true;
            break;
        }

        options.textTitleBanner = LocaManager.GetString("NEWS_HEADER");
        options.textParentPopup = LocaManager.GetString("PARENTAL_INFO");
        options.textParentButton = LocaManager.GetString("PARENTAL_CONFIRM");
        options.fontParentPopup = FontManager.fontStd;
        options.fontParentButton = FontManager.fontStd;
        options.fontTitleBanner = FontManager.fontBold;
        options.fontParentCounter = FontManager.fontCounter;
        options.refreshInterval = 300f;
        options.language = LocaManager.activeLocale;
        options.urlFacebookBrowser = urlFacebookBrowser;
        options.urlFacebookApp = urlFacebookApp;
        options.serverURL = serverURL;

		// In the editor, dataPath points at the Assets folder, so /../ puts a Savegames folder
		// beside it; the folder is created if needed. On devices the file goes directly under
		// persistentDataPath.
		if (Application.isEditor)
		{
        	options.pathSaveFile = Application.dataPath + "/../Savegames/";
			
			if(!System.IO.Directory.Exists(options.pathSaveFile))
			{
				System.IO.Directory.CreateDirectory(options.pathSaveFile);
			}

			options.pathSaveFile = options.pathSaveFile + nameSaveFile;      
		}
		else       
		{
			options.pathSaveFile = Application.persistentDataPath + "/" + nameSaveFile;
		}

        // Deactivation wins over a found config. The warning appears only when no config matched
        // and deactivated is false.
        if (deactivated)
        {
            CrossPromo.CrossPromo.Deactivate();
        }
        else if (initialized)
        {
            CrossPromo.CrossPromo.Init(options);
        }
        else
            Debug.LogWarning("CrossPromoWrapper: no suitable config found for " + options.platform.ToString());
    }
}
