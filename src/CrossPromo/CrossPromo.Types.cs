using UnityEngine;

namespace CrossPromo
{
    public enum PlatformID
    {
        undef,
        ios,
        google,
        amazon,
        opera,
        samsung,
        windows,
        windowsPhone
    }

    public enum RetVal
    {
        success,
        notInitialized,
        noBannersAvailable,
        fileNotFound,
        loadTextureError,
        loadTextureFailed,
        unityError
    }

    /// <summary>
    /// What the game hands to CrossPromo.Init.
    /// </summary>
    public class Options
    {
        public PlatformID platform;
        public string id;
        public string language;
        public bool parentalMode;
        public string textTitleBanner;
        public string textParentPopup;
        public string textParentButton;
        public Font fontParentPopup;
        public Font fontParentButton;
        public Font fontParentCounter;
        public Font fontTitleBanner;
        public float refreshInterval;
        public string urlFacebookBrowser;
        public string urlFacebookApp;
        public string pathSaveFile;
        /// <summary>
        /// Replaces the built-in server address when set.
        /// </summary>
        public string serverURL;
    }

    /// <summary>
    /// One banner of the list, as parsed and saved.
    /// </summary>
    public class BannerInfo
    {
        public string name;
        public long version;
        public string link;
        public string originalURL;
        public int index;
        public bool isNew;

        public BannerInfo(string _name, long _version, string _link, string _originalURL, int _index, bool _isNew)
        {
            name = _name;
            version = _version;
            link = _link;
            originalURL = _originalURL;
            index = _index;
            isNew = _isNew;
        }

        /// <summary>
        /// Sorts by index, the banner's line in the list.
        /// </summary>
        public static int Compare(BannerInfo _a, BannerInfo _b)
        {
            return _a.index.CompareTo(_b.index);
        }
    }

    /// <summary>
    /// A banner as GetBannerData hands it out.
    /// </summary>
    public class BannerData
    {
        public string name;
        public Sprite sprite;
        public string link;
        public bool isNew;

        public BannerData(string _name, Sprite _sprite, string _link, bool _isNew)
        {
            name = _name;
            sprite = _sprite;
            link = _link;
            isNew = _isNew;
        }
    }
}
